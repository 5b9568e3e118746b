using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.Exporting.Interfaces;
using System;
using System.Linq;

namespace GALMEZA.TestExecutive.Exporting
{
    /// <summary>
    /// Finds an entity by name in the database, turns it into the item to export and loads the
    /// sub-entities that item needs.
    /// </summary>
    public abstract class TEEntityLoaderBase<TEntity, TLoaded> : ITEEntityLoader<TLoaded>
        where TEntity : class, INameData
        where TLoaded : class
    {
        #region Protected Methods
        /// <summary>
        /// Loads what the exported form of the item reads.
        /// </summary>
        protected abstract void LoadSubEntities(TLoaded loadedItem, ITEDatabaseService context);
        #endregion


        #region Public Methods
        /// <summary>
        /// Returns the entity with exactly this name, or null when there is none.
        /// </summary>
        public virtual TEntity GetItemFromContext(ITEDatabaseService ctx, string itemName)
        {
            return ctx.Get<TEntity>().FirstOrDefault(e => e.Name == itemName);
        }

        /// <summary>
        /// By default the entity itself is the loaded item.
        /// </summary>
        public virtual TLoaded ConvertEntityToLoadedItem(TEntity entity, ITEDatabaseService ctx)
        {
            return entity as TLoaded;
        }

        /// <summary>
        /// Returns the loaded item with its sub-entities; throws when no entity has this name.
        /// </summary>
        public TLoaded LoadItem(ITEDatabaseService context, string itemName)
        {
            var entity = GetItemFromContext(context, itemName);
            if (entity == null)
                throw new InvalidOperationException($"Could not find any {typeof(TEntity).Name} with name '{itemName}' to export.");

            var loadedItem = ConvertEntityToLoadedItem(entity, context);
            LoadSubEntities(loadedItem, context);
            return loadedItem;
        }
        #endregion
    }
}
