using System.Collections.Generic;
using MelbeTo.Common;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface that pulls UserProduct objects from the database
    /// </summary>
    public interface IUserProductRepository
    {
        /// <summary>
        /// Deletes User UserProduct list from the database
        /// </summary>
        /// <param name="userId"></param>
        void DeleteProductListData(string userId);

        /// <summary>
        /// Saves UserProducts list to the database
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="response"></param>
        /// <param name="type"></param>
		void SaveProductListData(string userId, IList<UserProductDetails> response, Common.JsonObjectType type);

        /// <summary>
        /// Gets the UserProducts list from the database
        /// </summary>
        /// <returns></returns>
        IList<UserProductDetails> GetProducts(string userId);

		/// <summary>
		/// Overload that also takes the user's HierarchySettings.
		/// </summary>
		IList<UserProductDetails> GetProducts(string userId, HierarchySettings hs);

		/// <summary>
		/// Gets one product for a user by product id.
		/// </summary>
		UserProductDetails GetProduct(string userId, long productId);
    }
}
