/*
 * Product list payload for one company, carrying its ProductList entries and a sync-top date
 * string.
 */
using System.Collections.Generic;

namespace MelbeTo.Common.Entities
{
    public class ProductListResponse
    {
        public string CompanyId { get; set; }
        public string SyncTopDate { get; set; }
        public List<ProductList> ProductList { get; set; }
    }
}
