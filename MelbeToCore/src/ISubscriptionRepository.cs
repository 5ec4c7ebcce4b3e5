using MelbeTo.Common;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface that pulls subscription objects from the database
    /// </summary>
    public interface ISubscriptionRepository
    {
        /// <summary>
        /// Saves the user's subscription to the database
        /// </summary>
        /// <param name="userId"></param>
        void SaveSubscription(string userId, Subscription subscription, Common.JsonObjectType type);

        /// <summary>
        /// Gets the user's subscription from the database
        /// </summary>
        /// <returns></returns>
        Subscription GetSubscription(string userId);
    }
}
