/*
 * Specializes JsonExporterBase for scripts: the exported item is a ScriptExportableDataV1 holding
 * a script and a model-parameter table, and the output is a ScriptJsonContainerV1. Name data here
 * is ScriptExportableItemNameData, which carries an IsState flag alongside the name. Constructors
 * take single or multiple items, either preloaded with a file path or looked up through an
 * optional database service.
 */
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Exporting
{
    public class JsonScriptExporterV1 :
        JsonExporterBase<Importing.Models.ScriptExportableDataV1, ScriptExportableItemNameData, ScriptEntityLoader, Importing.Models.ScriptJsonContainerV1>
    {
        #region Constructors
        public JsonScriptExporterV1(IEnumerable<ExportableItemData<Importing.Models.ScriptExportableDataV1>> inputData, ExportingOptions options = null) : 
            base(inputData, options)
        { }

        public JsonScriptExporterV1(ExportableItemData<Importing.Models.ScriptExportableDataV1> inputData, ExportingOptions options = null) : 
            base(inputData, options)
        { }

        public JsonScriptExporterV1(ScriptExportableItemNameData inputNameData, DB.Interfaces.ITEDatabaseService ctx = null, ExportingOptions options = null) : 
            base(inputNameData, ctx, options)
        { }

        public JsonScriptExporterV1(IEnumerable<ScriptExportableItemNameData> inputNameData, DB.Interfaces.ITEDatabaseService ctx = null, ExportingOptions options = null) : 
            base(inputNameData, ctx, options)
        { }
        #endregion



        #region Member Methods
        #region Abstract Member Methods
        public override Importing.Models.ScriptJsonContainerV1 ToExportableEntity(Importing.Models.ScriptExportableDataV1 inputData)
        {
            return new Importing.Models.ScriptJsonContainerV1(inputData);
        }

        public override ScriptEntityLoader CreateEntityLoader(ScriptExportableItemNameData singleInputNameData)
        {
            // Unlike the method and table exporters, the loader is built from each item's IsState
            // flag, so a state and a plain script with the same name resolve to different
            // entities.
            return new ScriptEntityLoader(singleInputNameData.IsState);
        }
        #endregion
        #endregion
    }
}
