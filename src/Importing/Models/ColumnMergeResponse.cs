/*
 * Builds merge responses for a DataTable import through three static factories, each of which sets
 * MergeCond. The incompatible response carries only a name in ValidName. The compatible response
 * carries the table in ConsistentData together with its required ColumnCompatibleData. The equal
 * response carries the table with optional compatible data.
 */
using System;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Enums;

namespace GALMEZA.TestExecutive.Importing.Models;

public class ColumnMergeResponse : ImportMergeResponse<DataTable, ColumnCompatibleData>
{
    public static ColumnMergeResponse CreateIncompatibleResponse(string uniqueItemName)
    {
        // The name is only checked for null, so an empty string still produces a response.
        if (uniqueItemName == null)
        {
            throw new ArgumentNullException(nameof(uniqueItemName));
        }
        return new ColumnMergeResponse()
        {
            ValidName = uniqueItemName,
            MergeCond = ImportMergeResult.Incompatible
        };
    }

    public static ColumnMergeResponse CreateCompatibleResponse(DataTable compatibleItem, ColumnCompatibleData compatibleData)
    {
        // Both arguments are required, so a compatible response always has both ConsistentData and
        // CompatibleData set.
        if (compatibleItem == null)
        {
            throw new ArgumentNullException(nameof(compatibleItem));
        }

        if (compatibleData == null)
        {
            throw new ArgumentNullException(nameof(compatibleData));
        }
        return new ColumnMergeResponse()
        {
            MergeCond = ImportMergeResult.Compatible,
            ConsistentData = compatibleItem,
            CompatibleData = compatibleData
        };
    }

    /// <summary>
    /// Unlike the compatible case, a null compatibleData is accepted here, so CompatibleData may be
    /// null on an equal response.
    /// </summary>
    public static ColumnMergeResponse CreateEqualResponse(DataTable equalItem, ColumnCompatibleData compatibleData)
    {
        if (equalItem == null)
        {
            throw new ArgumentNullException(nameof(equalItem));
        }

        return new ColumnMergeResponse()
        {
            MergeCond = ImportMergeResult.Consistent,
            ConsistentData = equalItem,
            CompatibleData = compatibleData
        };
    }
}
