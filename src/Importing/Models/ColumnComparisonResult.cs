/*
 * Describes how incoming columns compare with existing ones as one of three outcomes, built only
 * through the static factories around a private constructor that sets MergeCond and the three
 * collections. The equal result carries common and uncommon columns and leaves NewParameters null.
 * The incompatible result leaves every collection null. The compatible result needs a non-empty
 * set of new columns.
 */
using System;
using System.Collections.Generic;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Enums;
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models;

public class ColumnComparisonResult : ImportComparisonResultBase<IColumnData>
{
    public ICollection<CommonColumnResult> CommonParameters { get; set; }
    public ICollection<Column> UncommonParameters { get; set; }

    private ColumnComparisonResult(ImportMergeResult mergeCond,
        ICollection<IColumnData> newParameters = default,
        ICollection<CommonColumnResult> commonParameters = default,
        ICollection<Column> uncommonParameters = default)
    {
        MergeCond = mergeCond;
        NewParameters = newParameters;
        CommonParameters = commonParameters;
        UncommonParameters = uncommonParameters;
    }

    public static ColumnComparisonResult CreateEqualResult(ICollection<CommonColumnResult> commonColumns, ICollection<Column> uncommonParameters)
        => new(ImportMergeResult.Consistent, commonParameters: commonColumns, uncommonParameters: uncommonParameters);

    public static ColumnComparisonResult CreateIncompatibleResult()
        => new(ImportMergeResult.Incompatible);

    public static ColumnComparisonResult CreateCompatibleResult(ICollection<IColumnData> newParameters,
        ICollection<CommonColumnResult> commonParameters, ICollection<Column> uncommonParameters)
    {
        if (newParameters == null)
        {
            throw new ArgumentNullException(nameof(newParameters));
        }

        // After the null check, an empty collection throws ArgumentException, so every compatible
        // result carries at least one new column. The common and uncommon collections are not
        // checked and may be null.
        if (newParameters.Count == 0)
        {
            throw new ArgumentException("For consistent result, there must be at least one new parameter",
                nameof(newParameters));
        }
        return new ColumnComparisonResult(ImportMergeResult.Compatible, newParameters, commonParameters,
                uncommonParameters);
    }
}
