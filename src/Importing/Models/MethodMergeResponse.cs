using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Enums;
using GALMEZA.TestExecutive.Importing.Interfaces;
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Importing.Models
{
    /// <summary>
    /// Represents a response from merging a method definition.
    /// </summary>
    public class MethodMergeResponse : ImportMergeResponse<Method, ICollection<IImportableMethodParameter>> 
    {

        /// <summary>
        /// Creates a response indicating incompatibility.
        /// </summary>
        public static MethodMergeResponse CreateIncompatibleResponse(string uniqueItemName)
        {
            if (uniqueItemName == null) 
                throw new System.ArgumentNullException(nameof(uniqueItemName));

            // Only the new name is set; ConsistentData and CompatibleData stay unset because the
            // incoming method is added as a separate item.
            return new MethodMergeResponse
            {
                ValidName = uniqueItemName,
                MergeCond = ImportMergeResult.Incompatible,
            };
        }

        /// <summary>
        /// Creates a response indicating that the item is compatible with another one existing in the database,
        /// and they got merged successfully.
        /// </summary>
        public static MethodMergeResponse CreateCompatibleResponse(Method compatibleItem, ICollection<IImportableMethodParameter> newParameters)
        {
            if (compatibleItem == null) 
                throw new System.ArgumentNullException(nameof(compatibleItem));

            if (newParameters == null) 
                throw new System.ArgumentNullException(nameof(newParameters));

            // Zero new parameters means the method is identical, so CreateEqualResponse must be
            // used instead, keeping Compatible distinct from Consistent.
            if (newParameters.Count == 0) 
                throw new System.ArgumentException("For consistent merge result, there must be at least one new parameter", nameof(newParameters));

            // ValidName is not set, so a compatible merge reuses the existing method's name and
            // adds its new parameters to that method.
            return new MethodMergeResponse
            {
                MergeCond = ImportMergeResult.Compatible,
                ConsistentData = compatibleItem,
                CompatibleData = newParameters,
            };
        }

        /// <summary>
        /// Creates a response indicating that the item is identical to another one existing in the database.
        /// </summary>
        public static MethodMergeResponse CreateEqualResponse(Method equalItem)
        {
            if (equalItem == null) 
                throw new System.ArgumentNullException(nameof(equalItem));

            // CompatibleData stays unset because nothing is added to the existing method.
            return new MethodMergeResponse
            {
                MergeCond = ImportMergeResult.Consistent,
                ConsistentData = equalItem,
            };
        }

    }
}
