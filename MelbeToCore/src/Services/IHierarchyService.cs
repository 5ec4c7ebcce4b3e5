using System.Collections.Generic;

namespace MelbeTo.Core.Services
{
    /// <summary>
    /// Interface that used to define service for hierarchy types
    /// </summary>
    public interface IHierarchyService
    {
        /// <summary>
        /// Gets the hierarchy list for a type
        /// </summary>
		Dictionary<long, string> GetHierarchyList(string type);
    }
}
