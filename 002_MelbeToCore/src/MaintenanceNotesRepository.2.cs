using System;
using System.Collections.Generic;
using SQLite;
using MvvmCross.Plugins.Sqlite;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using modelEntities = MelbeTo.Common.Entities;
using System.Linq;
using Newtonsoft.Json;

namespace MelbeTo.Core
{
	/// <summary>
	/// Keeps all maintenance notes as one JSON row keyed "MaintenanceNotes" in the shared
	/// JsonEntity table; reads deserialize it and filter in memory.
	/// </summary>
	public class MaintenanceNotesRepository : IMaintenanceNotesRepository
	{
		private readonly SQLiteConnection _connection;

		public MaintenanceNotesRepository (IMvxSqliteConnectionFactory factory)
		{
			_connection = factory.GetConnection("melbeto.sql");

			// Creates the table only if it is missing, so cached rows persist across construction.
			_connection.CreateTable<JsonEntity>();
		}

		public void DeleteMaintenanceNotesListData ()
		{
			// Removes every row typed MaintenanceNote, regardless of Id.
			var datas = _connection.Table<JsonEntity> ().Where (data => data.ObjectType == JsonObjectType.MaintenanceNote);
			foreach (var data in datas) {
				_connection.Delete (data);
			}
		}


		public IList<MaintenanceNote> GetMaintenanceNotes ()
		{
			var responses = _connection.Table<JsonEntity> ().Where (response => response.ObjectType == JsonObjectType.MaintenanceNote);
			// Returns the first cached row's list, or null when nothing is cached.
			foreach (var response in responses) {
				return JsonConvert.DeserializeObject<IList<MaintenanceNote>> (response.ObjectData);
			}
			return null;
		}


		/// <summary>
		/// Null when nothing is cached; an empty list when no note matches location, question and
		/// product together.
		/// </summary>
		public IList<MaintenanceNote> GetMaintenanceNotes (long LocationID, long QuestionId, long ProductId)
		{
			var responses = _connection.Table<JsonEntity> ().Where (response => response.ObjectType == JsonObjectType.MaintenanceNote);
			foreach (var response in responses) {
				var _data = JsonConvert.DeserializeObject<IList<MaintenanceNote>> (response.ObjectData);

				if (_data != null) {
					return _data.Where (s => s.LocationId == LocationID
																	 && s.QuestionId == QuestionId
																	 && s.ProductId == ProductId)
																	 .ToList ();
				}
			}
			return null;
		}



		/// <summary>
		/// First note matching all three ids, or null.
		/// </summary>
		public MaintenanceNote GetMaintenanceNote (long LocationID, long QuestionId, long ProductId)
		{
			var responses = _connection.Table<JsonEntity> ().Where (response => response.ObjectType == JsonObjectType.MaintenanceNote);
			foreach (var response in responses) {
				var _data = JsonConvert.DeserializeObject<IList<MaintenanceNote>> (response.ObjectData);

				if (_data != null) {
					return _data.Where (s => s.LocationId == LocationID
																	 && s.QuestionId == QuestionId
																	 && s.ProductId == ProductId)
																	 .FirstOrDefault ();
				}
			}
			return null;
		}

		/// <summary>
		/// Overwrites the single fixed-Id row when present, otherwise inserts it with a creation
		/// time. Saving under a type other than MaintenanceNote makes the data invisible to this
		/// repository's reads.
		/// </summary>
		public void SaveMaintenanceNotesData (IList<MaintenanceNote> response, JsonObjectType type)
		{
			 var entity = _connection.Table<JsonEntity> ().Where (t => t.Id == "MaintenanceNotes").FirstOrDefault ();
			if(entity != null) {
				entity.ObjectData = JsonConvert.SerializeObject (response);
				entity.ObjectType = type;
				_connection.Update (entity);
			} else {
				entity = new JsonEntity{ Id="MaintenanceNotes", ObjectType = type, ObjectData = JsonConvert.SerializeObject (response), Created = DateTime.Now };
				_connection.Insert (entity);
			}
		}
	}


}
