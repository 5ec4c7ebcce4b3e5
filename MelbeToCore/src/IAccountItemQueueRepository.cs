using System.Collections.Generic;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface that pulls LocationAccountQueueItem objects from the database
    /// </summary>
    public interface IAccountItemQueueRepository
    {
        /// <summary>
        /// Deletes a LocationAccountQueueItem from the database
        /// </summary>
        void DeleteLocationAccountQueueItem(long id, long locationId);
		/// <summary>
		/// Gets the queue items for one location.
		/// </summary>
		IList<LocationAccountQueueItem> GetLocationAccountQueueItems(long locationId);
		/// <summary>
		/// Gets a user's pending and failed queue items.
		/// </summary>
		IList<LocationAccountQueueItem> GetPendingAndFailedLocationAccountQueueItems(string userId);
		/// <summary>
		/// Gets one item by id and location.
		/// </summary>
		LocationAccountQueueItem GetLocationAccountQueueItem(long id, long locationId);

        /// <summary>
        /// Saves a queue item.
        /// </summary>
        void SaveLocationAccountQueueItem(LocationAccountQueueItem noteQueueItem);
    }
}
