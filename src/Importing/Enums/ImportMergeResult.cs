namespace GALMEZA.TestExecutive.Importing.Enums
{
    /// <summary>
    /// How an imported item was merged with the item of the same name already in the database.
    /// </summary>
    public enum ImportMergeResult
    {
        /// <summary>
        /// An identical item exists and is reused.
        /// </summary>
        Consistent,

        /// <summary>
        /// The existing item is extended with what the imported one adds.
        /// </summary>
        Compatible,

        /// <summary>
        /// The items differ; the imported one is stored as a new item under a unique name.
        /// </summary>
        Incompatible,
    }
}
