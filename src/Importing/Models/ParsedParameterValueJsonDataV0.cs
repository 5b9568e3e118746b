/*
 * Version-0 JSON parameter value after ids are resolved into names. It has the same shape as the
 * INI values.
 */
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class ParsedParameterValueJsonDataV0 : IImportablePValue
    {
        public string RawValue { get; set; }
        public string MethodParamName { get; set; }
        public string DataTableName { get; set; }
        public string DataTableKey { get; set; }
        public bool? ExplicitIsUserVisible { get; set; }
    }
}
