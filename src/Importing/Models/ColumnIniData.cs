/*
 * Holds one data-table column read from an INI source: its name, data type and position.
 */
using GALMEZA.CommonModels;
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class ColumnIniData : IColumnData
    {
        public string Name { get; set; }
        public DataType DataType { get; set; }
        public int Position { get; set; }
    }
}
