using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface for the Settings repository
    /// </summary>
    public interface ISettingsRepository
    {
        /// <summary>
        /// Gets the settings from the database
        /// </summary>
        /// <returns></returns>
        Settings GetSettings();

        /// <summary>
        /// Inserts the settings.
        /// </summary>
        void Insert(Settings settings);

        /// <summary>
        /// Updates existing settings.
        /// </summary>
        void Update(Settings settings);

        /// <summary>
        /// Deletes the settings.
        /// </summary>
        void Delete(Settings settings);
    }
}
