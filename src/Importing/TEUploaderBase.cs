using System.Linq.Expressions;
using GALMEZA.Databases.Models;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;
using Microsoft.EntityFrameworkCore;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Base of the uploaders, which store one importable item in the database, merging it with the
    /// existing item of its name as the upload parameters allow.
    /// </summary>
    public abstract class TEUploaderBase<TItem, TResult>
        where TItem : IImportableItem
    {
        /// <summary>
        /// The database the item is stored in.
        /// </summary>
        protected ITEDatabaseService Context { get; }

        /// <summary>
        /// The item to store.
        /// </summary>
        protected TItem Item { get; }

        /// <summary>
        /// How the item is stored.
        /// </summary>
        protected UploadParams Params { get; }

        /// <summary>
        /// The conditions that new unique names follow.
        /// </summary>
        protected DbNameAddConditions NameConditions => Params.Conditions ?? DbNameAddConditions.Default;

        /// <summary>
        /// The result of <see cref="Upload"/>.
        /// </summary>
        public TResult Result { get; protected set; }

        protected TEUploaderBase(ITEDatabaseService context, TItem item, UploadParams uploadParams)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            Item = item ?? throw new ArgumentNullException(nameof(item));
            Params = uploadParams ?? throw new ArgumentNullException(nameof(uploadParams));
        }

        /// <summary>
        /// Stores the item and sets <see cref="Result"/>.
        /// </summary>
        public abstract void Upload();

        /// <summary>
        /// Finds the first item that matches, among the items added but not saved yet and the stored
        /// items.
        /// </summary>
        protected static TEntity FindItem<TEntity>(DbSet<TEntity> set, Expression<Func<TEntity, bool>> predicate)
            where TEntity : class
        {
            return set.Local.AsQueryable().FirstOrDefault(predicate) ?? set.FirstOrDefault(predicate);
        }

        /// <summary>
        /// Gets a name, made from the given one by the naming conditions, that no item of the set
        /// has.
        /// </summary>
        protected string GetValidName<TEntity>(DbSet<TEntity> set, string name, Expression<Func<TEntity, string>> getName)
            where TEntity : class
        {
            var takenNames = set.Select(getName).AsEnumerable().Concat(set.Local.AsQueryable().Select(getName)).ToHashSet();
            return NameConditions.GetValidName(name, takenNames.Contains);
        }
    }
}
