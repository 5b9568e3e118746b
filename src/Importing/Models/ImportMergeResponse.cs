/*
 * Outcome of merging an imported item, with a valid name, consistent data, the merge condition and
 * compatible data.
 */
using GALMEZA.TestExecutive.Importing.Enums;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class ImportMergeResponse<TItem, TParameter>
    {
        public string ValidName { get; init; }
        public TItem ConsistentData { get; init; }
        public ImportMergeResult MergeCond { get; init; }
        public TParameter CompatibleData { get; init; }

        /// <summary>
        /// Protected, so only derived types can create instances and fill the init-only properties.
        /// </summary>
        protected ImportMergeResponse()
        {
        }
    }
}
