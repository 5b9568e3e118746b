/*
 * Keeps an in-memory map from import keys to entities so that items already met during an import
 * can be found again without a new lookup. Lookups return null for a null or unknown key instead
 * of throwing. One overload re-reads the entity from the database service by the stored Id.
 * AddItem refuses a key that is already present, while AddOrReplaceItem swaps in the new item.
 * LeftJoin merges in another mapper's entries.
 */
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.DB.Interfaces;

namespace GALMEZA.TestExecutive.Importing
{
    public class ImportItemMapper<TKey, TEntity>
        where TEntity : class, IKeyData
    {
        protected Dictionary<TKey, TEntity> LoadedMapper { get; } = new Dictionary<TKey, TEntity>();


        public ICollection<TEntity> LoadedValues => LoadedMapper.Values;

        public TEntity? GetLoadedItem(TKey key)
        {
            if (key == null) { return null; }

            if (!LoadedMapper.ContainsKey(key)) { return null; }

            return LoadedMapper[key];
        }

        /// <summary>
        /// The stored instance is used only for its Id, and the caller gets what context.Find
        /// returns for that Id. A null context throws before the key is checked, even when the key
        /// is null.
        /// </summary>
        public TEntity? GetLoadedItem(ITEDatabaseService context, TKey key)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }

            if (key == null) { return null; }

            if (!LoadedMapper.ContainsKey(key)) { return null; }

            return context.Find<TEntity>(LoadedMapper[key].Id);
        }


        public bool RemoveItem(TKey key)
        {
            return LoadedMapper.Remove(key);
        }

        public void AddOrReplaceItem(TKey key, TEntity item)
        {
            // Removing the old entry first lets AddItem succeed; otherwise its duplicate check
            // returns false and keeps the old item.
            if (IsPreviouslyLoaded(key))
            {
                RemoveItem(key);
            }
            AddItem(key, item);
        }
        public bool AddItem(TKey key, TEntity item)
        {
            if (IsPreviouslyLoaded(key)) { return false; }
            LoadedMapper.Add(key, item);
            return true;
        }


        public bool IsPreviouslyLoaded(TKey key)
        {
            return LoadedMapper.ContainsKey(key);
        }

        public void ClearLoadedItems()
        {
            LoadedMapper.Clear();
        }

        /// <summary>
        /// Existing keys keep this mapper's entity, and second is left unchanged. For example, this
        /// {1:A} joined with second {1:B, 2:C} gives {1:A, 2:C}.
        /// </summary>
        public void LeftJoin(ImportItemMapper<TKey, TEntity> second)
        {
            foreach (var (key, value) in second.LoadedMapper)
            {
                if (!IsPreviouslyLoaded(key))
                {
                    LoadedMapper.Add(key, value);
                }
            }
        }
    }
}
