/*
 * A note text tied to one location, question and product by their ids.
 */
namespace MelbeTo.Common.Entities
{
	public class MaintenanceNote
	{
		public virtual long LocationId { get;set;}
		public virtual long QuestionId {get;set;}
		public virtual string Note {get;set;}
		public virtual long ProductId {get;set;}
	}
}
