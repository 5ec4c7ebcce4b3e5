using System.Threading.Tasks;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core.Services
{
    /// <summary>
    /// Interface that used to define service for sync operation
    /// </summary>
    public interface ISyncService
    {
        /// <summary>
        /// Creates a zip of the survey data and queues it for upload
        /// </summary>
        /// <param name="surveyId">Survey identifier.</param>
		/// <param name="id">survey identifier.</param>
        Task CreateAndQueueZipForUpload(string surveyId, System.Guid id);

        /// <summary>
        /// Gets the updated status of the current survey
        /// </summary>
        /// <param name="spl">Survey packet list.</param>
        Task<UploadState> GetUpdatedStatus(Common.SurveyPacketList spl);


        /// <summary>
        /// Creates or updates a location note, together with its queue item.
        /// </summary>
        Task CreateUpdateNote(UserLocationNote note, LocationAccountQueueItem noteQueueItem);


        /// <summary>
        /// Called when [tick].
        /// </summary>
        /// <param name="args">Arguments.</param>
        void OnTick(object args);


    }
}
