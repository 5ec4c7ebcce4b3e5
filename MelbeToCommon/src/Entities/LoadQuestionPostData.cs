/*
 * JSON payload with an id and a SynedDate, whose wire names are fixed by JsonProperty.
 */
using Newtonsoft.Json;

namespace MelbeTo.Common.Entities
{
	public class LoadQuestionPostData:BaseEntity
	{
		[JsonProperty("Id")]public  long Id { get; set; }
		[JsonProperty("SynedDate")]public  string SynedDate { get; set; }
			}
}
