using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Interfaces;
using GALMEZA.TestExecutive.Core.Enums;
using GALMEZA.TestExecutive.Interfaces.Tests;

namespace GALMEZA.TestExecutive.Core.Barcode
{
    /// <summary>
    /// Reads the serials of a station's nests by barcode and changes the loaded script when a barcode calls for
    /// another model.
    /// </summary>
    public interface IScriptChanger
    {
        /// <summary>
        /// How the station runs its nests.
        /// </summary>
        TestManagerMode Type { get; }

        /// <summary>
        /// Configures the tester for the loaded model.
        /// </summary>
        Task ConfigureTester(IStateMachine stateMachine, ITEModelDataProvider modelProvider);

        /// <summary>
        /// Sets the options of the barcode reads.
        /// </summary>
        void SetBarcodeConfiguration(BarcodeConfigurations configuration);

        /// <summary>
        /// Reads the serials of the nests.
        /// </summary>
        Task<ScriptChangerResult> ReadBarcode(IStateMachine stateMachine, ITestManagerService testManagerService, int nest);
    }
}
