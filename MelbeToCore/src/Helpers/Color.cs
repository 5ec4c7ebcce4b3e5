/*
 * Defines the app's fixed palette as static MvvmCross colors that screens share by name.
 */
using MvvmCross.Platform.UI;

namespace MelbeTo.Core.Helpers
{
	public static class Color
	{
		/// <summary>
		/// Runs once, before any property is first read. Each color takes red, green, blue and
		/// alpha components, and an alpha of 255 makes every one fully opaque. Some names have
		/// identical component values, so changing one entry does not change the other.
		/// </summary>
		static Color()
		{
			LightBlue = new MvxColor(0, 188, 229, 255);
			DarkBlue = new MvxColor(0, 53, 81, 255);
			SelectedAnswerView = new MvxColor(217, 243, 247, 255);
			UnSelectedAnswerView = new MvxColor(0, 188, 229, 255);
			SelectedAnswerFont = new MvxColor(60, 76, 76, 255);
			UnSelectedAnswerFont = new MvxColor(255, 255, 255, 255);
			QuestionFont = new MvxColor(0, 53, 81, 255);
			InstructionFont = new MvxColor(60, 76, 76, 255);
			SurveyListBg = new MvxColor(247, 249, 249, 255);
			NavQuestionAnsweredBG = new MvxColor(202, 71, 0, 255);
			NavQuestionCurrentBG = new MvxColor(242, 252, 254, 255);
			White = new MvxColor(255, 255, 255, 255);
			TempRecorded = new MvxColor(238, 234, 235, 255);
		}

#pragma warning disable IDE1006 // Naming Styles

		/// <summary>
		/// The setters are private, so outside code can read these colors but only the static
		/// constructor assigns them.
		/// </summary>
		public static MvxColor LightBlue { get; private set; }
		public static MvxColor DarkBlue { get; private set; }
		public static MvxColor SelectedAnswerView { get; private set; }
		public static MvxColor UnSelectedAnswerView { get; private set; }
		public static MvxColor SelectedAnswerFont { get; private set; }
		public static MvxColor UnSelectedAnswerFont { get; private set; }
		public static MvxColor QuestionFont { get; private set; }
		public static MvxColor InstructionFont { get; private set; }
		public static MvxColor SurveyListBg { get; private set; }
		public static MvxColor NavQuestionAnsweredBG { get; private set; }
		public static MvxColor NavQuestionCurrentBG { get; private set; }
		public static MvxColor White { get; private set; }
		public static MvxColor TempRecorded { get; private set; }
#pragma warning restore IDE1006 // Naming Styles
	}
}
