/*
 * Carries an importable table's name, file path, optional version, non-key columns and key cell
 * data as plain settable properties with no validation.
 */
using GALMEZA.CommonModels.Interfaces;

using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Importing.Interfaces {
    public class ManualImportableTable : IImportableDataTable {
        public string Name { get; set; }
        public string Filepath { get; set; }
        public int? FileVersion { get; set; }
        public IEnumerable<IColumnData> NonKeyColumnList { get; set; }
        public IEnumerable<IReadableCellData> KeyDataList { get; set; }
    }
}
