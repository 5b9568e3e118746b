/*
 * Complete script read from JSON, bundling its scripts, methods, data tables and state scripts
 * under one importable item.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class ParsedScriptJsonDataV0 : JsonImportableItemBase, IImportableIndependentScript
    {
        public override string Name { get; set; }
        public override string Filepath { get; set; }
        public override int? FileVersion { get; set; }
        public List<IImportableScript> Scripts { get; set; }
        public List<IImportableMethod> Methods { get; set; }
        public List<IImportableDataTable> Tables { get; set; }
        public List<IImportableScript> States { get; set; }

        //Interface accessors
        IEnumerable<IImportableScript> IImportableIndependentScript.Scripts => Scripts;
        /// <summary>
        /// These interface views return whatever list is assigned. No list is created here, so each
        /// view is null until its property is set.
        /// </summary>
        IEnumerable<IImportableMethod> IImportableIndependentScript.Methods => Methods;
        IEnumerable<IImportableDataTable> IImportableIndependentScript.Tables => Tables;
        IEnumerable<IImportableScript> IImportableIndependentScript.States => States;
    }
}
