using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface that pulls HierarchySettings objects from the database
    /// </summary>
    public interface IHierarchySettingsRepository
    {
        /// <summary>
        /// Gets the HierarchySettings list from the database
        /// </summary>
        /// <returns></returns>
		HierarchySettings GetHierarchySettings(string userId);

        /// <summary>
        /// Inserts the settings.
        /// </summary>
        void Insert(HierarchySettings hierarchySettings);

        /// <summary>
        /// Updates existing settings.
        /// </summary>
        void Update(HierarchySettings hierarchySettings);

        /// <summary>
        /// Deletes the settings.
        /// </summary>
        void Delete(HierarchySettings hierarchySettings);
    }
}
