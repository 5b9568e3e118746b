using GALMEZA.TestExecutive.Importing.Interfaces;
using System.Collections.Generic;
using GALMEZA.TestExecutive.Importing.Enums;

namespace GALMEZA.TestExecutive.Importing.Models
{
    /// <summary>
    /// A class to wrap the result of comparison between 2 importable method definition items.
    /// </summary>
    public class MethodComparisonResult : ImportComparisonResultBase<IImportableMethodParameter>
    {
        /// <summary>
        /// Create a new instance indicating the input items were totally identical (Consistent).
        /// </summary>
        public static MethodComparisonResult CreateEqualResult()
        {
            // NewParameters stays null for equal and incompatible results; only a compatible
            // result carries parameters.
            return new MethodComparisonResult(ImportMergeResult.Consistent);
        }

        /// <summary>
        /// Create a new instance indicating the input items were incompatible and can not be merged.
        /// </summary>
        public static MethodComparisonResult CreateIncompatibleResult()
        {
            return new MethodComparisonResult(ImportMergeResult.Incompatible);
        }

        /// <summary>
        /// Create a new instance indicating the input items were compatible and can be merged, and they got merged.
        /// </summary>
        public static MethodComparisonResult CreateCompatibleResult(ICollection<IImportableMethodParameter> newParameters)
        {
            if (newParameters == null) throw new System.ArgumentNullException(nameof(newParameters));
            // An empty list would describe items with nothing to merge, which is the consistent
            // case, so a compatible result requires at least one new parameter to keep the two
            // states apart.
            if (newParameters.Count == 0) throw new System.ArgumentException("For consistent result, there must be at least one new parameter", nameof(newParameters));

            return new MethodComparisonResult(ImportMergeResult.Compatible, newParameters);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodComparisonResult"/> class.
        /// </summary>
        private MethodComparisonResult(ImportMergeResult mergeCond, ICollection<IImportableMethodParameter> newParameters = null)
        {
            MergeCond = mergeCond;
            // The collection is stored by reference, so later changes the caller makes to it show
            // through this result.
            NewParameters = newParameters;
        }
    }
}
