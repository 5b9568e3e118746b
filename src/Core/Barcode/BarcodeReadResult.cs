using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Core.Barcode
{
    /// <summary>
    /// A barcode read: its outcome, the barcode as read, and the script of the model it names.
    /// </summary>
    public class BarcodeReadResult
    {
        /// <summary>
        /// The outcome of the read.
        /// </summary>
        public BarcodeResult BarcodeResult { get; init; }

        /// <summary>
        /// The barcode as the scanner gave it.
        /// </summary>
        public string RawBarcode { get; init; }

        /// <summary>
        /// The script of the model the barcode names, if it names one.
        /// </summary>
        public Script Script { get; init; }
    }
}
