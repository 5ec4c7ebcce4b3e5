/*
 * Wraps a list of SurveyMappingNode items under a same-named property.
 */
using System.Collections.Generic;

namespace MelbeTo.Common.Entities
{
    public class SurveyMappingNodeList
    {
        public IList<SurveyMappingNode> SurveyMappingNode { get; set; }
    }
}
