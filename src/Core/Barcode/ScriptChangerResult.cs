namespace GALMEZA.TestExecutive.Core.Barcode
{
    /// <summary>
    /// The serials a script changer read, one per nest, and the outcome of the reading.
    /// </summary>
    public class ScriptChangerResult
    {
        /// <summary>
        /// The outcome of the last read.
        /// </summary>
        public BarcodeResult Result { get; set; }

        /// <summary>
        /// The serials read, in nest order.
        /// </summary>
        public List<string> Barcodes { get; set; } = new();

        /// <summary>
        /// Creates the result of a reading over several nests.
        /// </summary>
        public static ScriptChangerResult CreateMultiNestScan(List<string> barcodes, BarcodeResult result)
        {
            return new ScriptChangerResult { Barcodes = barcodes, Result = result };
        }
    }
}
