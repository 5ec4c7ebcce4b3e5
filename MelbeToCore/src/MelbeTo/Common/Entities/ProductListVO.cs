/*
 * Selection view objects for product and answer pickers. ProductListVOList gathers chosen
 * ProductListVO items and renders them as one newline-separated label, with a placeholder when
 * empty. ProductListVO and AnswerListVO compare by their ids and display by Name.
 */
using MelbeTo.Core.Helpers;
using MvvmCross.Platform.UI;

using System.Text;
using System.Collections.Generic;

namespace MelbeTo.Common.Entities
{
	public class ProductListVO
	{
		public string ProductId { get; set; }

		public string Name { get; set; }

		public decimal? MinTemp { get; set; }

		public decimal? MaxTemp { get; set; }

		private bool _isSelected = false;

		public bool IsSelected {
			get { return _isSelected; }
			set { _isSelected = value; }
		}

		public override string ToString ()
		{
			return Name;
		}

		/// <summary>
		/// Products are equal when their ProductId strings match, whatever their names or selection
		/// state; List lookups such as Contains and Remove use this.
		/// </summary>
		public override bool Equals (object obj)
		{
			ProductListVO p = (ProductListVO)obj;
			return ProductId == p.ProductId;
		}

		public ProductListVO ()
		{
		}
	}


	public class ProductListVOList
	{
		public ProductListVOList ()
		{
			ProductList = new List<ProductListVO> ();
		}

		public IList<ProductListVO> ProductList { get; set; }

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

		/// <summary>
		/// Returns the same label as ToString.
		/// </summary>
		public string Name { get { return ToString (); } }

		/// <summary>
		/// True when the list holds at least one product; expects ProductList to be non-null.
		/// </summary>
		public bool HasProducts ()
		{
			return ProductList.Count > 0;
		}

		/// <summary>
		/// The label always starts with a newline, then one line per product name; products A and B
		/// give newline, A, newline, B, newline. With no products, the builder holds only the
		/// leading newline (one character where the newline is \n), so "SELECT ANSWER(S)" is
		/// appended.
		/// </summary>
		public override string ToString ()
		{
			StringBuilder answersBuilder = new StringBuilder ();
			answersBuilder.AppendLine ();
			foreach (var product in ProductList) {
				answersBuilder.AppendLine (product.Name);
			}
			if (answersBuilder.Length <= 1)
				answersBuilder.AppendLine ("SELECT ANSWER(S)");

			return answersBuilder.ToString ();
		}
	}


	/// <summary>
	/// View Object for Answer List
	/// </summary>
	public class AnswerListVO
	{
		public string AnswerId { get; set; }

		public string Name { get; set; }

		public override string ToString ()
		{
			return Name;
		}

		/// <summary>
		/// Answers compare equal by AnswerId only.
		/// </summary>
		public override bool Equals (object obj)
		{
			AnswerListVO a = (AnswerListVO)obj;
			return AnswerId == a.AnswerId;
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
