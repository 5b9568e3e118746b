// Stands in for the maker's GALMEZA.CommonModels.Interfaces data contracts: IKeyData, INameData, IDataTableCell,
// IReadableCellData.
namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// An item stored under an integer key.
/// </summary>
public interface IKeyData
{
    /// <summary>The key.</summary>
    int Id { get; set; }
}

/// <summary>
/// An item with a name.
/// </summary>
public interface INameData
{
    /// <summary>The name.</summary>
    string Name { get; set; }
}

/// <summary>
/// A non-key cell of a data-table row.
/// </summary>
public interface IDataTableCell
{
    /// <summary>The cell text.</summary>
    string Value { get; }

    /// <summary>The name of the cell's column.</summary>
    string ColumnName { get; }
}

/// <summary>
/// A key cell of a data table with the non-key cells of its row.
/// </summary>
public interface IReadableCellData
{
    /// <summary>The key text.</summary>
    string Value { get; set; }

    /// <summary>The non-key cells of the row.</summary>
    IEnumerable<IDataTableCell> RowValues { get; }
}
