using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Enums;

namespace GALMEZA.TestExecutive.Importing.Models
{
    /// <summary>
    /// Represents a response from merging a key-based definition item.
    /// </summary>
    public class KeyMergeResponse
    {
        /// <summary>
        /// Gets the valid name to use for the new item to add in the database. May be different for the input
        /// name if it was renamed.
        /// </summary>
        public string ValidName { get; init; }

        /// <summary>
        /// Gets the existing item with a consistent name and value. <b>Note:</b> In case a duplicate with a different value is found,
        /// this property will be null, since there are no data to associate with a key-based definition, 
        /// unlike a methods definition or a test adapter.
        /// </summary>
        public Data ConsistentKeyData { get; init; }

        /// <summary>
        /// Gets the merge condition.
        /// </summary>
        public ImportMergeResult MergeCond { get; init; }

        /// <summary>
        /// Private default constructor to prevent creating instances of this class without using the static methods.
        /// </summary>
        private KeyMergeResponse() { }

        /// <summary>
        /// Creates a response indicating incompatibility.
        /// This means that there is a duplicate with the same name but different value.
        /// </summary>
        public static KeyMergeResponse CreateIncompatibleResponse(string uniqueItemName)
        {
            // A null name is rejected because an incompatible item is stored under this name and
            // no existing data is linked, so the name is the only thing the caller can use.
            if (uniqueItemName == null)
                throw new System.ArgumentNullException(nameof(uniqueItemName));

            // ConsistentKeyData stays null here, so callers must check MergeCond before reading it
            // rather than testing for a null item.
            return new KeyMergeResponse
            {
                ValidName = uniqueItemName,
                MergeCond = ImportMergeResult.Incompatible
            };
        }

        /// <summary>
        /// Creates a response indicating consistency.
        /// This means that there is a duplicate with the same name and same value.
        /// </summary>
        public static KeyMergeResponse CreateEqualResponse(Data equalItem)
        {
            // The existing item is what the caller links to in place of adding a new one, so a
            // response without it would give nothing to reuse.
            if (equalItem == null)
                throw new System.ArgumentNullException(nameof(equalItem));

            // ValidName is left null because the stored item keeps its own name and no new item is
            // added.
            return new KeyMergeResponse
            {
                ConsistentKeyData = equalItem,
                MergeCond = ImportMergeResult.Consistent
            };
        }

    }
}
