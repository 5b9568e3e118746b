namespace GALMEZA.TestExecutive.Core.Barcode
{
    /// <summary>
    /// The options of a barcode read.
    /// </summary>
    public class BarcodeConfigurations
    {
        /// <summary>
        /// The options used when none are configured: any barcode of one character or more, read within 60 seconds.
        /// </summary>
        public static BarcodeConfigurations DefaultBarcodeOptions => new();

        /// <summary>
        /// The shortest barcode accepted.
        /// </summary>
        public int MinSize { get; set; } = 1;

        /// <summary>
        /// How long a read waits for a barcode.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
    }
}
