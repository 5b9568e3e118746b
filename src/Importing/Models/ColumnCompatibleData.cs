/*
 * Bundles the new columns, key cell data, and common and uncommon columns that describe a
 * compatible column merge.
 */
namespace GALMEZA.TestExecutive.Importing.Models;

using System.Collections.Generic;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.DB;
using Interfaces;

public class ColumnCompatibleData
{
    public ICollection<Column> UncommonColumns { get; init; }
    public ICollection<CommonColumnResult> CommonColumns { get; init; }
    public ICollection<IColumnData> NewColumns { get; init; }
    public ICollection<IReadableCellData> KeyDataList { get; init; }

    public ColumnCompatibleData(ICollection<IColumnData> newColumns, ICollection<IReadableCellData> keyDataList,
        ICollection<CommonColumnResult> commonColumns, ICollection<Column> uncommonColumns)
    {
        // Each null argument becomes an empty collection, so readers need no null checks unless an
        // object initializer later sets a property to null.
        UncommonColumns = uncommonColumns ?? [];
        KeyDataList = keyDataList ?? [];
        NewColumns = newColumns ?? [];
        CommonColumns = commonColumns ?? [];
    }
}
