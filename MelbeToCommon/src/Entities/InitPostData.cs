/*
 * JSON payload whose JsonProperty attributes fix the wire names, so renaming the C# properties
 * keeps the JSON keys.
 */
using Newtonsoft.Json;
namespace MelbeTo.Common.Entities
{
	public class InitPostData:BaseEntity
	{
		[JsonProperty("DBCorruption")] public string DBCorruption{get;set;}
		[JsonProperty("SynedDate")] public string SynedDate{get;set;}
		[JsonProperty("Id")] public  int Id { get; set; }
				public InitPostData (){}
	}
}
