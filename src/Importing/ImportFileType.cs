namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// The file formats an importer reads, taken from the file extension.
    /// </summary>
    public enum ImportFileType
    {
        /// <summary>
        /// An .ini file.
        /// </summary>
        Ini,

        /// <summary>
        /// A .json file.
        /// </summary>
        Json,

        /// <summary>
        /// Any other extension.
        /// </summary>
        NotSupported,
    }
}
