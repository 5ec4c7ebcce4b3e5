/*
 * Keeps per-user product lists as serialized JSON rows in SQLite and reads them back whole,
 * filtered by hierarchy settings, or as one product by id. The constructor opens the shared
 * connection and ensures the table exists before any method queries it. Every lookup matches on
 * user id plus the UserProductList type and deserializes with Json.NET. Saving updates the found
 * row or inserts a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Platform;
using MvvmCross.Plugins.Sqlite;
using Newtonsoft.Json;
using SQLite;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;


namespace MelbeTo.Core
{
    /// <summary>
    /// Stores each user's product list as one JSON blob in the JsonEntity table, matched by user id
    /// and the UserProductList object type.
    /// </summary>
    public class UserProductRepository : IUserProductRepository
    {
        private readonly SQLiteConnection _connection;

        public UserProductRepository(IMvxSqliteConnectionFactory factory)
        {
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE);
            // sqlite-net creates the table only when it is missing, so existing rows survive each
            // construction.
            _connection.CreateTable<JsonEntity>();
        }

        public void DeleteProductListData(string userId)
        {
            var data = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserProductList && t.Id == userId);

            // Every matching row is deleted, so extra rows for one user are cleared too.
            foreach (var d in data)
            {
                _connection.Delete(d);
            }

        }

        public IList<UserProductDetails> GetProducts(string userId)
        {
            var response = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserProductList && t.Id == userId);

            foreach (var r in response)
            {
                // Returns the first matching row's list; null when no row exists or the stored
                // JSON is null.
                return JsonConvert.DeserializeObject<IList<UserProductDetails>>(r.ObjectData);
            }

            return null;
        }
      
        public IList<UserProductDetails> GetProducts(string userId, HierarchySettings hs)
        {
            IList<UserProductDetails> filteredUserProducts = new List<UserProductDetails>();

            IList<UserProductDetails> products = new List<UserProductDetails>();
            var response = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserProductList && t.Id == userId);

            foreach (var r in response)
            {
                // Unlike the single-argument overload, the last matching row wins. A null
                // deserialization result makes products null, which the check below handles.
                products = JsonConvert.DeserializeObject<IList<UserProductDetails>>(r.ObjectData);
            }

            if (products != null)
            {
                // Filtered is typed IList, so the appending overload binds. A product tagged for
                // both the company and the team is added twice, in the order company, division,
                // team, territory, location.
                filteredUserProducts.AddRange(products.Where(s => s.IsProductInTags(hs.CompanyId, TagType.COMPANY)).ToList());
                filteredUserProducts.AddRange(products.Where(s => s.IsProductInTags(hs.DivisionId, TagType.DIVISION)).ToList());
                filteredUserProducts.AddRange(products.Where(s => s.IsProductInTags(hs.TeamId, TagType.TEAM)).ToList());
                filteredUserProducts.AddRange(products.Where(s => s.IsProductInTags(hs.TerritoryId, TagType.TERRITORY)).ToList());
                // The location match takes the location id as a string plus the territory, team
                // and division ids.
                filteredUserProducts.AddRange(products.Where(s => s.IsProductInLocation(hs.LocationId.ToString(), hs.TerritoryId, hs.TeamId, hs.DivisionId)).ToList());
                
                
                // When no row exists or the JSON is null, an empty list is returned rather than
                // null.
                return filteredUserProducts;
            }

            else
                return filteredUserProducts;
        }

        public UserProductDetails GetProduct(string userId, long productId)
        {
            var response = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserProductList && t.Id == userId);

            foreach (var r in response)
            {
                // A row whose list deserializes to null is skipped and the next matching row is
                // tried.
                var products = JsonConvert.DeserializeObject<IList<UserProductDetails>>(r.ObjectData);

                if (products != null)
                {
                    // Yields null when no product has the requested id.
                    return products.Where(s => s.ProductId == productId).FirstOrDefault();
                }
            }

            return null;
        }

        public void SaveProductListData(string userId, IList<UserProductDetails> response, JsonObjectType type)
        {
            // The lookup matches only the UserProductList type, but the row is written with the given
            // type, so saving another type makes the next lookup miss it and insert a second row.
            var userData = _connection.Table<JsonEntity>().Where(t =>t.ObjectType == JsonObjectType.UserProductList && t.Id == userId).FirstOrDefault();

            //Already have data for the user
            if (userData != null)
            {
                //set the value for users products
                userData.ObjectData = JsonConvert.SerializeObject(response);

                //set the type
                userData.ObjectType = type;

                //Update
                _connection.Update(userData);

            }
            //First Time the User is trying to access the data
            else
            {
                // Created is set only here; the update path leaves the original timestamp
                // unchanged.
                var data = new JsonEntity { Id = userId, ObjectType = type, ObjectData = JsonConvert.SerializeObject(response), Created = DateTime.Now };

                _connection.Insert(data);
            }
        }


    }
}
