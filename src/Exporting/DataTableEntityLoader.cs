namespace GALMEZA.TestExecutive.Exporting
{
    /// <summary>
    /// Loads a DataTable together with its columns and rows; the loaded item is the entity itself.
    /// </summary>
    public class DataTableEntityLoader : TEEntityLoaderBase<DB.DataTable, DB.DataTable>
    {
        #region Protected Method
        /// <summary>
        /// The columns, the key values and the row values of each key are loaded.
        /// </summary>
        protected override void LoadSubEntities(DB.DataTable item, DB.Interfaces.ITEDatabaseService context)
        {
            context.LoadKeysRowValues(item);
        }
        #endregion
    }
}
