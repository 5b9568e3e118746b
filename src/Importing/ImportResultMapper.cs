/*
 * Groups import results by the entity each one refers to, creating an empty set for an entity the
 * first time one of its results is added. GetEnumerator lets foreach walk the entity-and-set pairs
 * directly.
 */
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing
{
    public class ImportResultMapper<TEntity>
        where TEntity : class, IKeyData
    {
        public Dictionary<TEntity, HashSet<ITEImportResult<TEntity>>> LoadedResultDic { get; }

        public ImportResultMapper()
        {
            LoadedResultDic = new Dictionary<TEntity, HashSet<ITEImportResult<TEntity>>>();
        }

        public void AddResult(ITEImportResult<TEntity> item)
        {
            if (item == null) { throw new ArgumentNullException(nameof(item)); }

            if (!LoadedResultDic.ContainsKey(item.ResultObj))
            {
                LoadedResultDic.Add(item.ResultObj, new HashSet<ITEImportResult<TEntity>>());
            }
            // The set drops a result equal to one already recorded for that entity, so adding the
            // same result twice keeps one copy.
            LoadedResultDic[item.ResultObj].Add(item);
        }

        public Dictionary<TEntity, HashSet<ITEImportResult<TEntity>>>.Enumerator GetEnumerator()
        {
            return LoadedResultDic.GetEnumerator();
        }
    }
}
