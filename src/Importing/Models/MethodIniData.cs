/*
 * Method definition read from an INI source, with its parameter list. The constructor creates an
 * empty list.
 */
using GALMEZA.TestExecutive.Importing.Interfaces;
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class MethodIniData : IniImportableItemBase, IImportableMethod
    {
        public override string Filepath { get; set; }
        public override int? FileVersion { get; set; }
        public override string Name { get; set; }
        public ICollection<MethodParameterIniData> Parameters { get; set; }
        /// <summary>
        /// Gives the same collection as Parameters, typed as the importable parameter interface.
        /// </summary>
        public IEnumerable<IImportableMethodParameter> ParameterData => Parameters;
        public MethodIniData(string name, string filepath, int fileVersion)
        {
            Name = name;
            Filepath = filepath;
            FileVersion = fileVersion;
            Parameters = [];
        }
    }
}
