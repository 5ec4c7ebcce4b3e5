/*
 * Holds one survey row's data and derives its completion caption; the colour and icon start at
 * defaults that other code may replace.
 */
using System;
using MelbeTo.Core.Helpers;
using MvvmCross.Platform.UI;

namespace MelbeTo.Common.Entities
{
	/// <summary>
	/// View Object for Survey List and Survey Start
	/// </summary>
	public class SurveyVO
	{
		public string SurveyId { get; set; }

		public string Name { get; set; }

		public int SortOrder { get; set; }

		public DateTime LastCompletedDate { get; set; }

		/// <summary>
		/// An unset LastCompletedDate keeps its default of DateTime.MinValue and yields an empty
		/// caption. Any later date yields "Last completed " plus the date in month/day/year form.
		/// </summary>
		public String LastCompleteDateMessage {
			get {
				string _message = "";
				if (LastCompletedDate > DateTime.MinValue)
					_message = "Last completed " + LastCompletedDate.ToString ("M/d/yyy");
				return _message;
			}
		}

		private MvxColor _leftMarginViewColor = Color.LightBlue;

		public MvxColor LeftMarginViewColor {
			get { return _leftMarginViewColor; }
			set { _leftMarginViewColor = value; }
		}

		private string _surveyImage = "res:surveys_todo_icon";

		public string SurveyImage {
			get { return _surveyImage; }
			set { _surveyImage = value; }
		}

		public override string ToString ()
		{
			return Name;
		}

		/// <summary>
		/// Surveys are equal when SurveyId matches.
		/// </summary>
		public override bool Equals (object obj)
		{
			SurveyVO d = (SurveyVO)obj;
			return (this.SurveyId == d.SurveyId);
		}
	}
}
