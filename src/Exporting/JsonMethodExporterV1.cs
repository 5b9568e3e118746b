/*
 * Specializes JsonExporterBase for Method entities, mapping each one to a MethodJsonContainerV1.
 * The four constructors accept either Method entities paired with a file path or name data
 * resolved through an optional database service, one item or many, and add nothing beyond the base
 * call.
 */
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Exporting
{
    public class JsonMethodExporterV1 :
        JsonExporterBase<DB.Method, ExportableItemNameData, MethodEntityLoader, Importing.MethodJsonContainerV1>
    {
        #region Constructors
        public JsonMethodExporterV1(IEnumerable<ExportableItemNameData> inputNameData, DB.Interfaces.ITEDatabaseService ctx = null, ExportingOptions options = null) : 
            base(inputNameData, ctx, options)
        {}

        public JsonMethodExporterV1(IEnumerable<ExportableItemData<DB.Method>> inputData, ExportingOptions options = null) : 
            base(inputData, options)
        {}

        public JsonMethodExporterV1(ExportableItemNameData inputNameData, DB.Interfaces.ITEDatabaseService ctx = null, ExportingOptions options = null) : 
            base(inputNameData, ctx, options)
        {}

        public JsonMethodExporterV1(ExportableItemData<DB.Method> inputData, ExportingOptions options = null) : 
            base(inputData, options)
        {}
        #endregion


        #region Member Methods
        #region Abstract Member Methods
        public override Importing.MethodJsonContainerV1 ToExportableEntity(DB.Method inputData)
        {
            return new Importing.MethodJsonContainerV1(inputData);
        }

        public override MethodEntityLoader CreateEntityLoader(ExportableItemNameData singleInputNameData)
        {
            // The name data argument is unused, so every method gets the same kind of loader,
            // whose sub-entity step fetches the method's parameters.
            return new MethodEntityLoader();
        }
        #endregion
        #endregion
    }
}
