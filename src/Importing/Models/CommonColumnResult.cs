using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models;

/// <summary>
/// A column that the imported table shares with the existing table: both definitions.
/// </summary>
/// <param name="ExistingColumn">The column of the existing table.</param>
/// <param name="ImportedColumn">The column of the imported table.</param>
public record CommonColumnResult(Column ExistingColumn, IColumnData ImportedColumn);
