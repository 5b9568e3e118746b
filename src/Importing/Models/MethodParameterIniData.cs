/*
 * One method parameter read from an INI source. The default, minimum and maximum stay raw strings,
 * and are not converted by DataType here.
 */
using GALMEZA.CommonModels;
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class MethodParameterIniData : IImportableMethodParameter
    {
        public string Name { get; set; }
        public DataType DataType { get; set; }
        public bool IsOptional { get; set; }
        public string DefaultValue { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string UnitOfMeasure { get; set; }
        public int Position { get; set; }
    }
}
