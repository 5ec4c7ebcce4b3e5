/*
 * Holds one past survey run's counts, status, location and packets as a record derived from
 * BaseEntity.
 */
using System;
using MelbeTo.Common.Entities;


namespace MelbeTo.Common
{
	/// <summary>
	/// View Object for sync service to sync historical surveys from to server
	/// </summary>
	public class HistoryVO : BaseEntity
	{
		public HistoryVO ()
		{
		}



		public string NumberOfQuestionsAnswered { get; set; }

		public int NumberOfPhotoAttachments { get; set; }

		public int NumberOfVideoAttachments { get; set; }

		public string DeviceInformation { get; set; }

		public string SurveyId { get; set; }

		public string SurveyName { get; set; }

		public SurveyPacketList SurveyPacketList { get; set; }

		public string SurveyStartDateTimeString { get; set; }

		public DateTime SurveyStartDateTime { get; set; }

		public string Status { get; set; }

		public string LocationName { get; set; }

		public string ErrorImage { get; set; }

		public Guid Id { get; set; }

		/// <summary>
		/// Null gives false. Otherwise records are equal only when both Id and SurveyStartDateTime
		/// match, so the same Id with a different start time counts as a different record.
		/// </summary>
		public override bool Equals (object obj)
		{
			if (obj == null)
				return false;
			
			HistoryVO d = (HistoryVO)obj;
			return (this.Id == d.Id &&  this.SurveyStartDateTime == d.SurveyStartDateTime);
		}
	}
}
