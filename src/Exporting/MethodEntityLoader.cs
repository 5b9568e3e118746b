/*
 * Loader for Method entities whose only extra step is fetching the method's parameters through the
 * database service.
 */
namespace GALMEZA.TestExecutive.Exporting
{
    public class MethodEntityLoader : TEEntityLoaderBase<DB.Method, DB.Method>
    {
        #region Protected Method
        protected override void LoadSubEntities(DB.Method item, DB.Interfaces.ITEDatabaseService context)
        {
            context.LoadMethodParameters(item);
        }
        #endregion
    }
}
