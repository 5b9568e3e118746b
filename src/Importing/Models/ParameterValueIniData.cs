/*
 * One step parameter value from an INI source. It is either a literal value or a reference to a
 * data-table entry.
 */
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class ParameterValueIniData : IImportablePValue
    {
        public string MethodParamName { get; set; }
        public string RawValue { get; set; }
        public string DataTableName { get; set; }
        public string DataTableKey { get; set; }
        public bool? ExplicitIsUserVisible { get; set; }

        /// <summary>
        /// Literal form: DataTableName and DataTableKey stay null. Both constructors set
        /// ExplicitIsUserVisible to true.
        /// </summary>
        public ParameterValueIniData(string name, string value)
        {
            MethodParamName = name;
            RawValue = value;
            ExplicitIsUserVisible = true;
        }

        /// <summary>
        /// Reference form: RawValue stays null, and the value comes from the named table and key.
        /// </summary>
        public ParameterValueIniData(string name, string dataTableName, string dataTableKey)
        {
            MethodParamName = name;
            DataTableName = dataTableName;
            DataTableKey = dataTableKey;
            ExplicitIsUserVisible = true;
        }
    }
}
