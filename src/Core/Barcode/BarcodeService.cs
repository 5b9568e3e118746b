using System.Text.RegularExpressions;
using GALMEZA.Hardware.Interfaces;
using GALMEZA.Settings.Manager;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.Interfaces.Tests;
using Serilog;

namespace GALMEZA.TestExecutive.Core.Barcode
{
    /// <summary>
    /// Reads barcodes from the scanner and finds the model each one names.
    /// </summary>
    public class BarcodeService
    {
        /// <summary>
        /// The key of the barcode parser that extracts the model name.
        /// </summary>
        public const string ModelKeyName = "model";

        private readonly IBarcodeScanner _scanner;
        private readonly ITestManagerService _testManagerService;
        private readonly ITEDatabaseService _context;
        private readonly CancellationToken _cancellationToken;

        /// <summary>
        /// Initializes a barcode service.
        /// </summary>
        /// <param name="scanner">The barcode scanner.</param>
        /// <param name="testManagerService">The station, whose nests hold the loaded scripts.</param>
        /// <param name="context">The database holding the scripts of the models.</param>
        /// <param name="cancellationToken">Cancels the reads.</param>
        public BarcodeService(IBarcodeScanner scanner, ITestManagerService testManagerService, ITEDatabaseService context, CancellationToken cancellationToken = default)
        {
            _scanner = scanner ?? throw new ArgumentNullException(nameof(scanner));
            _testManagerService = testManagerService ?? throw new ArgumentNullException(nameof(testManagerService));
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Reads one barcode at a nest.
        /// </summary>
        /// <param name="nest">The nest index.</param>
        /// <param name="options">The options of the read.</param>
        /// <returns>The outcome, the barcode and the script of the model it names.</returns>
        public async Task<BarcodeReadResult> ReadBarcodeAsync(int nest, BarcodeConfigurations options)
        {
            options ??= BarcodeConfigurations.DefaultBarcodeOptions;
            string rawBarcode;
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken))
            {
                timeout.CancelAfter(options.Timeout);
                try
                {
                    rawBarcode = await _scanner.ReadAsync(nest, timeout.Token);
                }
                catch (OperationCanceledException)
                {
                    return new BarcodeReadResult { BarcodeResult = _cancellationToken.IsCancellationRequested ? BarcodeResult.OperationCancelled : BarcodeResult.Timeout };
                }
                catch (Exception e)
                {
                    Log.Error(e, "Barcode scanner failed at nest {Nest}.", nest);
                    return new BarcodeReadResult { BarcodeResult = BarcodeResult.Error };
                }
            }

            rawBarcode = rawBarcode?.Trim();
            if (string.IsNullOrEmpty(rawBarcode))
                return new BarcodeReadResult { BarcodeResult = BarcodeResult.NotRead };
            if (rawBarcode.Length < options.MinSize)
                return new BarcodeReadResult { BarcodeResult = BarcodeResult.MinSize, RawBarcode = rawBarcode };

            return FindModel(nest, rawBarcode);
        }

        private BarcodeReadResult FindModel(int nest, string rawBarcode)
        {
            // A station with no model parser reads serials only, so every barcode belongs to the loaded model.
            if (!SettingsManager.Instance.BarcodeSettings.ParsersDic.TryGetValue(ModelKeyName, out var pattern))
                return new BarcodeReadResult { BarcodeResult = BarcodeResult.Ok, RawBarcode = rawBarcode };

            string modelName;
            try
            {
                modelName = Regex.Match(rawBarcode, pattern).Value.Trim();
            }
            catch (ArgumentException e)
            {
                Log.Error(e, "Invalid model pattern '{Pattern}'.", pattern);
                return new BarcodeReadResult { BarcodeResult = BarcodeResult.RegexError, RawBarcode = rawBarcode };
            }

            var script = _context.Scripts.FirstOrDefault(s => s.Name == modelName && !s.IsState);
            if (script == null)
                return new BarcodeReadResult { BarcodeResult = BarcodeResult.NotFoundInScriptList, RawBarcode = rawBarcode };

            var loadedScript = _testManagerService.TestManagers.ElementAtOrDefault(nest)?.ScriptToRun;
            var result = loadedScript?.Id == script.Id ? BarcodeResult.Ok : BarcodeResult.ChangeModel;
            return new BarcodeReadResult { BarcodeResult = result, RawBarcode = rawBarcode, Script = script };
        }
    }
}
