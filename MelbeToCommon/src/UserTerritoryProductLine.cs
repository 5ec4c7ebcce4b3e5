namespace MelbeTo.Common
{
    /// <summary>
    /// Links a user object to a tag such as a department or category. TagType says what kind of tag
    /// TagId refers to.
    /// </summary>
    public abstract class BaseUserObjectHasTag
    {
        /// <summary>
        /// The Id for the department, category,...
        /// </summary>
        public virtual long TagId { get; set; }

        /// <summary>
        /// The tyupe of the tags, categories, departments,...
        /// </summary>
        public virtual string TagType{ get; set; }

        /// <summary>
        /// The name of the department, category,...
        /// </summary>
        public virtual string TagName { get; set; }
    }

    /// <summary>
    /// Each id is a separate way to scope the association to a division, team, territory or
    /// location. The comments on the properties say which one is used.
    /// </summary>
    public abstract class BaseUserObjectHasLocation
    {
        /// <summary>
        /// If the association shoudl be made to a division, this should contain the global tag Id of the division
        /// </summary>
        public virtual long DivisionTagId { get; set; }
        /// <summary>
        /// If the association should be made to a team, this should contain the global tag Id of the team
        /// </summary>
        public virtual long TeamTagId { get; set; }
        /// <summary>
        /// If the association should be made to a territory, this should the global tag Id of the territory
        /// </summary>
        public virtual long TerritoryTagId { get; set; }
        /// <summary>
        /// If the association should be made to a location, this should contain the Id of the location
        /// </summary>
        public virtual long LocationId { get; set; }
    }

    /// <summary>
    /// Defines a relationship between this user object and a segment from the 
    /// product_tags table
    /// </summary>
    public class UserProductHasTag : BaseUserObjectHasTag
    {
    }

    /// <summary>
    /// Defines a relationship between this user object and a location
    /// </summary>
    public class UserProductHasLocation : BaseUserObjectHasLocation
    {
    }

    /// <summary>
    /// The Id and Name of a category
    /// Request Form: No FK present
    /// </summary>
    public class UserCategoryDetails
    {
        public virtual long CategoryId { get; set; }
        public virtual string CategoryName { get; set; }

    }
}
