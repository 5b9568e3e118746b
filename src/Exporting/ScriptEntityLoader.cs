/*
 * Loads scripts by name for export, keeping state and non-state scripts apart. Each script is
 * wrapped in a ScriptExportableDataV1 together with the model-parameter table. Then the script's
 * current data is filled in, and, when the table is present, its values, columns and key rows.
 */
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;
using System;
using System.Linq;

namespace GALMEZA.TestExecutive.Exporting
{
    public class ScriptEntityLoader : TEEntityLoaderBase<Script, GALMEZA.TestExecutive.Importing.Models.ScriptExportableDataV1>
    {
        #region Public Properties
        public bool IsState { get; }
        #endregion


        #region Protected Methods
        protected override void LoadSubEntities(GALMEZA.TestExecutive.Importing.Models.ScriptExportableDataV1 loadedItem, ITEDatabaseService context)
        {
            var script = loadedItem.Script;
            var table = loadedItem.ModelParametersTable;

            // Load All Script's Current Datas
            context.LoadAllScriptCurrentData(script);

            // A state may travel without the table
            if (table == null)
                return;

            // Load Data Values for the table
            context.LoadDataValues(table);

            // Loads the columns for this table
            context.LoadColumnData(table);

            // Loads the rows and data for this table
            context.LoadKeysRowValues(table);
        }
        #endregion


        #region Public Methods
        public override Script GetItemFromContext(ITEDatabaseService ctx, string itemName)
        {
            // Both the state flag and the name must match. With IsState true and the name X, a
            // non-state script named X is skipped, and no match yields null.
            return ctx.Get<Script>()
                .FirstOrDefault(s => s.IsState.Equals(IsState) && s.Name == itemName);
        }

        public override ScriptExportableDataV1 ConvertEntityToLoadedItem(Script entity, ITEDatabaseService ctx)
        {
            // The table comes from the context, not from the script, and may be null. In that case
            // LoadSubEntities loads only the script data.
            return new ScriptExportableDataV1(entity, ctx.GetModelParameterTable());
        }
        #endregion


        #region Constructor
        public ScriptEntityLoader(bool isState)
        {
            IsState = isState;
        }
        #endregion


    }
}
