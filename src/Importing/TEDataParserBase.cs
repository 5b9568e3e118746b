namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Base of the parsers that read one import file into an importable item.
    /// </summary>
    public abstract class TEDataParserBase
    {
        /// <summary>
        /// The path of the file to read.
        /// </summary>
        public string Filepath { get; }

        /// <summary>
        /// The file format the parser reads.
        /// </summary>
        public abstract ImportFileType ImportFileExtType { get; }

        protected TEDataParserBase(string filepath)
        {
            if (string.IsNullOrEmpty(filepath)) throw new ArgumentException($"'{nameof(filepath)}' cannot be null or empty.", nameof(filepath));
            Filepath = filepath;
        }
    }
}
