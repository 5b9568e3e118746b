// Stands in for the maker's GALMEZA.CommonModels DataType enum (shared library not served by any registry):
// the value types a method parameter or a data-table column can hold.
namespace GALMEZA.CommonModels;

/// <summary>
/// The data type of a method parameter or a data-table column.
/// </summary>
public enum DataType
{
    /// <summary>Text.</summary>
    String,
    /// <summary>Whole number.</summary>
    Int,
    /// <summary>Floating point number.</summary>
    Double,
    /// <summary>True or false; old models write it as an integer.</summary>
    Bool,
    /// <summary>Hexadecimal data.</summary>
    Hex,
    /// <summary>A message of hexadecimal bytes.</summary>
    Message,
    /// <summary>A message the user reads, given as a file path.</summary>
    UserMessage,
    /// <summary>The name of a message.</summary>
    MessageName,
    /// <summary>The description of a message.</summary>
    MessageDescription,
    /// <summary>A value taken from a data table.</summary>
    DataTable
}
