/*
 * Script read from an INI source, either a normal script or a state (IsState). It has one main
 * step and sets of referenced methods and states. DatatableKeyDic maps strings to string sets.
 * Because these are HashSets, duplicate entries collapse.
 */
using System.Collections.Generic;
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class ScriptIniData : IniImportableItemBase, IImportableDependentScript
    {
        public override string Name { get; set; }
        public override int? FileVersion { get; set; }
        public override string Filepath { get; set; }
        public bool IsState { get; set; }
        public StepIniData MainStep { get; set; }
        public HashSet<string> MethodSet { get; set; }
        public HashSet<string> StateSet { get; set; }
        public Dictionary<string, HashSet<string>> DatatableKeyDic { get; set; }
        IImportableStep IImportableScript.MainStep => MainStep;

        /// <summary>
        /// FileVersion is not set here, so it stays null. MainStep stays null until assigned, while
        /// the sets and dictionary start empty.
        /// </summary>
        public ScriptIniData(string name, string filepath, bool isState)
        {
            Name = name;
            IsState = isState;
            Filepath = filepath;
            MethodSet = [];
            StateSet = [];
            DatatableKeyDic = [];
        }
    }
}
