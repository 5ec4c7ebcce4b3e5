/*
 * Caches the survey list as one JSON document in a JsonEntity row of the shared SQLite file.
 * SaveSurveyListData serializes the whole list into the row with Id "SurveyList". Each read
 * deserializes the first row whose ObjectType is SurveyList and then filters in memory, so every
 * lookup parses the full list.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using MvvmCross.Plugins.Sqlite;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using Newtonsoft.Json;

namespace MelbeTo.Core
{
	public class SurveyRepository : ISurveyRepository
	{
		private readonly SQLiteConnection _connection;

		public SurveyRepository(IMvxSqliteConnectionFactory factory)
		{
			_connection = factory.GetConnection(Constants.SQLITE_DB_FILE, true);
			_connection.CreateTable<JsonEntity>();
		}

		/// <summary>
		/// Removes every row tagged SurveyList, so the readers return null until the next save.
		/// </summary>
		public void DeleteSurveyListData()
		{
			var pt = _connection.Table<JsonEntity>().Where(data => data.ObjectType == JsonObjectType.SurveyList);
			foreach (JsonEntity p in pt)
			{
				_connection.Delete(p);
			}
		}

		/// <summary>
		/// Returns null when nothing has been saved, rather than an empty list.
		/// </summary>
		public IList<Survey> GetSurveys()
		{
			var data = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.SurveyList).FirstOrDefault();
			if (data != null)
				return JsonConvert.DeserializeObject<IList<Survey>>(data.ObjectData);
			return null;
		}

		/// <summary>
		/// Keeps the surveys whose SurveyID is in surveyIds. An empty list means no match, while
		/// null means no stored data.
		/// </summary>
		public IList<Survey> GetSurveys(IList<long> surveyIds)
		{
			var data = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.SurveyList).FirstOrDefault();
			if (data != null)
			{
				var surveys = JsonConvert.DeserializeObject<IList<Survey>>(data.ObjectData);
				if (surveys != null)
					return surveys.Where(s => surveyIds.Contains(s.SurveyID)).ToList();
			}
			return null;
		}

		/// <summary>
		/// Returns null when no data is stored or when no survey has the given id.
		/// </summary>
		public Survey GetSurvey(long surveyId)
		{
			var data = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.SurveyList).FirstOrDefault();
			if (data != null)
			{
				var surveys = JsonConvert.DeserializeObject<IList<Survey>>(data.ObjectData);
				if (surveys != null)
					return surveys.Where(s => s.SurveyID == surveyId).FirstOrDefault();
			}
			return null;
		}

		/// <summary>
		/// Saves the survey list data.
		/// </summary>
		/// <param name="response">Surveys to store.</param>
		/// <param name="type">Type of the stored object.</param>
		public void SaveSurveyListData(IList<Survey> response, JsonObjectType type)
		{
			// The row is found by its fixed Id, while the readers select by ObjectType. The type
			// argument is stored on the row, so GetSurveys and GetSurvey see only data saved with
			// JsonObjectType.SurveyList.
			var json = _connection.Table<JsonEntity>().Where(t => t.Id == "SurveyList").FirstOrDefault();
			if (json != null)
			{
				json.ObjectData = JsonConvert.SerializeObject(response);
				json.ObjectType = type;
				_connection.Update(json);
			}
			else
			{
				// Created is set only when the row is first inserted; updates keep the original
				// time.
				var js = new JsonEntity
				{
					Id = "SurveyList",
					ObjectType = type,
					ObjectData = JsonConvert.SerializeObject(response),
					Created = System.DateTime.Now
				};
				_connection.Insert(js);
			}
		}
	}
}
