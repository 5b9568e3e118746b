/*
 * Turns DataTable entities into DataTableJsonContainerV1 objects for JSON export by filling in the
 * type slots and two hooks of JsonExporterBase. Items come either as loaded entities paired with a
 * file path or as name data looked up through an optional database service, one item or many.
 * Every constructor passes straight to the base.
 */
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Exporting
{
    public class JsonDataTableExporterV1 :
        JsonExporterBase<DB.DataTable, ExportableItemNameData, DataTableEntityLoader, Importing.DataTableJsonContainerV1>
    {
        #region Constructors
        public JsonDataTableExporterV1(IEnumerable<ExportableItemNameData> inputNameData, DB.Interfaces.ITEDatabaseService ctx = null, ExportingOptions options = null) : 
            base(inputNameData, ctx, options)
        { }

        public JsonDataTableExporterV1(IEnumerable<ExportableItemData<DB.DataTable>> inputData, ExportingOptions options = null) : 
            base(inputData, options)
        { }

        public JsonDataTableExporterV1(ExportableItemNameData inputNameData, DB.Interfaces.ITEDatabaseService ctx = null, ExportingOptions options = null) : 
            base(inputNameData, ctx, options)
        { }

        public JsonDataTableExporterV1(ExportableItemData<DB.DataTable> inputData, ExportingOptions options = null) :  
            base(inputData, options)
        { }
        #endregion



        #region Member Methods
        #region Abstract Member Methods
        /// <summary>
        /// Wraps the loaded table in its JSON container with no further mapping here.
        /// </summary>
        public override Importing.DataTableJsonContainerV1 ToExportableEntity(DB.DataTable inputData)
        {
            return new Importing.DataTableJsonContainerV1(inputData);
        }

        public override DataTableEntityLoader CreateEntityLoader(ExportableItemNameData singleInputNameData)
        {
            // The name data is not consulted, so each item gets a fresh parameterless
            // DataTableEntityLoader.
            return new DataTableEntityLoader();
        }
        #endregion
        #endregion
    }
}
