/*
 * One key of a data table, with the cells of its row exposed through IReadableCellData.
 */
using GALMEZA.CommonModels.Interfaces;
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class DtKeyIniData : IReadableCellData
    {
        public string Value { get; set; }
        public ICollection<DtCellIniData> RowValues { get; set; }
        IEnumerable<IDataTableCell> IReadableCellData.RowValues => RowValues;
    }
}
