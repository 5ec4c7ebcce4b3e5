/*
 * A product with size, SKUs, UPC, tags, location links, categories and an optional temperature
 * range. Its helpers test tag or location membership and search categories, SKUs and UPC by text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelbeTo.Common.Entities
{
    public class UserProductDetails
    {
        public virtual long ProductId { get; set; }

        public virtual string ProductName { get; set; }

        public virtual string Size { get; set; }

        public virtual IList<string> SKUs { get; set; }

        public virtual string UPC { get; set; }

        public List<UserProductHasTag> Tags { get; set; }

        public List<UserProductHasLocation> Locations { get; set; }

        public virtual decimal? MinTemp { get; set; }

        public virtual decimal? MaxTemp { get; set; }

        public List<string> Categories { get; set; }

        /// <summary>
        /// Joins categories with commas and no spaces, so [Dairy, Frozen] gives "Dairy,Frozen". A
        /// null or empty list gives an empty string.
        /// </summary>
        public string CategoryString
        {
            get
            {
                if (Categories == null || Categories.Count == 0)
                    return string.Empty;

                return string.Join(",", Categories);
            }
        }

        public string SKUsString
        { 
            get
            {
                if(SKUs == null || SKUs.Count == 0)
                    return string.Empty;

                return string.Join(",", SKUs);
            }
        }

        /// <summary>
        /// Matches only when a single tag has both the id and the type. The type comparison is
        /// ordinal and case-sensitive.
        /// </summary>
        public bool IsProductInTags(long tagId, string tagType)
        {
            if (Tags != null && Tags.FirstOrDefault(s => s.TagId == tagId && s.TagType == tagType) != null)
                return true;

            return false;
        }

        /// <summary>
        /// A match needs all four ids equal on the same link, so a matching location id with a
        /// different territory, team or division returns false.
        /// </summary>
        public bool IsProductInLocation(string locationId, long territoryId, long teamId, long divisionId)
        {
            if (Locations != null)
            {
                long locationIdLng = 0;

                // A null or empty locationId stays 0. Any other text must be numeric, because
                // Convert.ToInt64 throws on non-numeric input.
                if (!String.IsNullOrEmpty(locationId))
                    locationIdLng = Convert.ToInt64(locationId);
                if (Locations.FirstOrDefault(s => s.LocationId == locationIdLng && s.TerritoryTagId == territoryId && s.TeamTagId == teamId && s.DivisionTagId == divisionId) != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Does a case-insensitive substring search by upper-casing both sides, so "milk" matches
        /// the category "Whole Milk". Categories are checked first, then SKUs, then UPC, and null
        /// entries are skipped.
        /// </summary>
        public bool IsCategorySkuUPCInProduct(string searchTerm)
        { 
            if(Categories != null && Categories.FirstOrDefault(x => x != null && x.ToUpper().Contains(searchTerm.ToUpper())) != null)
                return true;

            if (SKUs != null && SKUs.FirstOrDefault(x => x != null && x.ToUpper().Contains(searchTerm.ToUpper())) != null)
                return true;

            if (UPC != null && UPC.ToUpper().Contains(searchTerm.ToUpper()))
                return true;

            return false;
        }


        public override string ToString()
        {
            return ProductName;
        }
    }
}
