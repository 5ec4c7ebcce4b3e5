using System.Collections.Generic;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
	/// <summary>
	/// Interface that pulls MaintenanceNote objects from the database
	/// </summary>
	public interface IMaintenanceNotesRepository
	{
		/// <summary>
		/// Deletes the MaintenanceNote list from the database
		/// </summary>
		void DeleteMaintenanceNotesListData();

		/// <summary>
		/// Save the MaintenanceNotes list to the database
		/// </summary>
		/// <param name="response"></param>
		/// <param name="type"></param>
		void SaveMaintenanceNotesData(IList<MaintenanceNote> response, Common.JsonObjectType type);

		/// <summary>
		/// Gets the MaintenanceNotes list from the database
		/// </summary>
		/// <returns></returns>
		IList<MaintenanceNote> GetMaintenanceNotes();

		/// <summary>
		/// Gets the notes matching a location, question and product.
		/// </summary>
		IList<MaintenanceNote> GetMaintenanceNotes(long LocationID, long QuestionId, long ProductId);

		/// <summary>
		/// Gets a single note matching a location, question and product.
		/// </summary>
		MaintenanceNote GetMaintenanceNote(long LocationID, long QuestionId, long ProductId);



	}
}
