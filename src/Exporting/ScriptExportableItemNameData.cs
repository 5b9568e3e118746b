namespace GALMEZA.TestExecutive.Exporting
{
    /// <summary>
    /// Name data of a script to export; IsState tells whether the name is looked up among the
    /// states or among the other scripts.
    /// </summary>
    public class ScriptExportableItemNameData : ExportableItemNameData
    {
        /// <summary>
        /// Whether the name is looked up among the states.
        /// </summary>
        public bool IsState { get; }

        public ScriptExportableItemNameData(string name, string filepath, bool isState = false) : base(name, filepath)
        {
            IsState = isState;
        }
    }
}
