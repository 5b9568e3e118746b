/*
 * Data table read from an INI source, split into ordinary column definitions and key rows. The
 * constructor starts both lists empty, so callers can add to them at once.
 */
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.Importing.Interfaces;
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class DataTableIniData : IniImportableItemBase, IImportableDataTable
    {
        public override int? FileVersion { get; set; }
        public override string Name { get; set; }
        public override string Filepath { get; set; }

        public List<ColumnIniData> NonKeyColumnList { get; set; }
        public ICollection<DtKeyIniData> KeyDataList { get; set; }

        /// <summary>
        /// The explicit interface members expose the concrete lists as read-only enumerations of
        /// the interface types. Code that holds only IImportableDataTable cannot add to them.
        /// </summary>
        IEnumerable<IReadableCellData> IImportableDataTable.KeyDataList => KeyDataList;
        IEnumerable<IColumnData> IImportableDataTable.NonKeyColumnList => NonKeyColumnList;

        public DataTableIniData(string name, string filepath, int fileVersion)
        {
            Name = name;
            Filepath = filepath;
            FileVersion = fileVersion;
            NonKeyColumnList = [];
            KeyDataList = [];
        }
    }
}
