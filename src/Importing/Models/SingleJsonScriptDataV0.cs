/*
 * Script built from a single JSON source. The state flag and main step can be set only during
 * initialization.
 */
using Newtonsoft.Json;
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class SingleJsonScriptDataV0 : JsonImportableItemBase, IImportableScript
    {
        public override string Name { get; set; }
        public override int? FileVersion { get; set; }
        public override string Filepath { get; set; }
        public bool IsState { get; init; }
        public IImportableStep MainStep { get; init; }
    }
}
