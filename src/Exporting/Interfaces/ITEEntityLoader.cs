using GALMEZA.TestExecutive.DB.Interfaces;

namespace GALMEZA.TestExecutive.Exporting.Interfaces
{
    /// <summary>
    /// Loads an item to export, by its name, from the database.
    /// </summary>
    public interface ITEEntityLoader<out TLoaded>
    {
        /// <summary>
        /// Returns the item with its sub-entities loaded; throws when no item has that name.
        /// </summary>
        TLoaded LoadItem(ITEDatabaseService context, string itemName);
    }
}
