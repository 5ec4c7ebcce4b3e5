/*
 * Bindable view objects for question-navigation entries, product follow-up rows and their answers.
 * They hold data set by other code and derive display colours and text from their flags. None
 * raises change notifications, so a view sees a flag change only when it reads the derived
 * properties again.
 */
using System;
using System.Collections.Generic;
using MelbeTo.Common.Entities;
using MelbeTo.Common;
using MelbeTo.Core.Helpers;

using System.Linq;
using MvvmCross.Platform.UI;


namespace MelbeTo.Common.Entities
{
	/// <summary>
	/// View Object for Navigation Question
	/// </summary>
	public class NavigationQuestionVO
	{
		public int QuestionIndex { get; set; }

		public string Question { get; set; }

		public string Answer { get; set; }

		public bool IsAnswered { get; set; }

		public bool IsCurrent { get; set; }

		/// <summary>
		/// The current question is highlighted; every other entry gets a white row, answered or
		/// not.
		/// </summary>
		public MvxColor BackgroundColor {
			get {
				if (IsCurrent)
					return Color.NavQuestionCurrentBG;
				return Color.White;
			}
		}

		/// <summary>
		/// Priority is current, then unanswered, then answered. A current question uses the
		/// highlight even if unanswered, and an answered, non-current one gets white.
		/// </summary>
		public MvxColor IndexBackgroundColor {
			get {
				if (IsCurrent)
					return Color.NavQuestionCurrentBG;
				else if (!IsAnswered)
					return Color.UnSelectedAnswerView;
				return Color.White;
			}
		}

		/// <summary>
		/// White text pairs only with the unanswered background chosen by IndexBackgroundColor;
		/// every other state uses SelectedAnswerFont.
		/// </summary>
		public MvxColor IndexFontColor {
			get {
				if (!IsAnswered && !IsCurrent)
					return Color.White;
				return Color.SelectedAnswerFont;
			}
		}
	}


	/// <summary>
	/// View Object for Product Follow Up
	/// </summary>
	public class ProductListFollowUpVO
	{
		public string ProductId { get; set; }

		public string Name { get; set; }

		public int SortOrder { get; set; }

		public string CreatedTime { get; set; }

		private IList<FollowUpVO> _answers = new List<FollowUpVO> ();

		public IList<FollowUpVO> Answers {
			get { return _answers; }
			set { _answers = value; }
		}

		/// <summary>
		/// Joins answer names in SortOrder order with ", ". A name over 20 characters is cut to 17
		/// plus "...", so a 25-character name shows as 20 characters, and a name of exactly 20
		/// stays whole. The separator is added before an answer whenever the string is already
		/// non-empty, even if that answer's name is empty, so answers A, empty, B give "A, , B". A
		/// null or empty list gives "".
		/// </summary>
		public string AnswerString {
			get {
				string answerString = "";
				if (Answers != null) {
					foreach (FollowUpVO _answer in Answers.OrderBy(x => x.SortOrder).ToList()) {
						if (!string.IsNullOrEmpty (answerString))
							answerString = answerString + ", ";

						if (!string.IsNullOrEmpty (_answer.Name)) {
							if (_answer.Name.Length > 20)
								answerString = answerString + _answer.Name.Substring (0, 17) + "...";
							else
								answerString = answerString + _answer.Name;
						}
					}
				}

				return answerString;
			}
		}

		/// <summary>
		/// New rows start with the SelectedAnswerView background, both hide flags true and not
		/// selected.
		/// </summary>
		private MvxColor _backgroundColor = Color.SelectedAnswerView;

		public MvxColor BackgroundColor {
			get { return _backgroundColor; }
			set { _backgroundColor = value; }
		}

		private bool _hideInRange = true;

		public bool HideInRange {
			get { return _hideInRange; }
			set { _hideInRange = value; }
		}

		private bool _hideNotInRange = true;

		public bool HideNotInRange {
			get { return _hideNotInRange; }
			set { _hideNotInRange = value; }
		}

		private bool _isSelected = false;

		public bool IsSelected {
			get { return _isSelected; }
			set { _isSelected = value; }
		}

		public override string ToString ()
		{
			return this.ProductId;
		}

		/// <summary>
		/// Equality rests on CreatedTime alone, so rows with different ProductId but the same
		/// CreatedTime compare equal, while ToString returns ProductId.
		/// </summary>
		public override bool Equals (object obj)
		{
			ProductListFollowUpVO p = (ProductListFollowUpVO)obj;
			return string.Equals (this.CreatedTime, p.CreatedTime);
		}
	}


	/// <summary>
	/// One answer inside ProductListFollowUpVO.Answers. Its SortOrder sets its place in
	/// AnswerString, and its colours start in the unselected state.
	/// </summary>
	public class FollowUpVO
	{
		public string QuestionId { get; set; }

		public string Name { get; set; }

		public int SortOrder { get; set; }

		public override string ToString ()
		{
			return Name;
		}

		private MvxColor _answerTextColor = Color.UnSelectedAnswerFont;

		public MvxColor AnswerTextColor {
			get { return _answerTextColor; }
			set { _answerTextColor = value; }
		}

		private MvxColor _answerBackgroundColor = Color.UnSelectedAnswerView;

		public MvxColor AnswerBackgroundColor {
			get { return _answerBackgroundColor; }
			set { _answerBackgroundColor = value; }
		}
	}
}
