/*
 * One cell value of a data-table row, linked to the column it belongs to.
 */
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class DtCellIniData : IDataTableCell
    {
        public string Value { get; set; }
        public ColumnIniData Column { get; set; }
        /// <summary>
        /// Null when no Column is attached, rather than throwing.
        /// </summary>
        public string ColumnName => Column?.Name;
    }
}
