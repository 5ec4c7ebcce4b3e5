using System;
using MvvmCross.Platform.Converters;
using System.Globalization;

namespace MelbeTo.Core.Converters
{
	public class DoubleValueConverter : MvxValueConverter<string,string>
	{

		/// <summary>
		/// Passes through partial input so typing is not disturbed: empty, a lone "-", or text
		/// with a "." like "12." or "1.0" are returned unchanged. Otherwise 1234567 becomes
		/// "1,234,567" in the current culture.
		/// </summary>
		protected override string Convert (string value, Type targetType, object parameter, CultureInfo culture)
		{
			if (string.IsNullOrEmpty(value) || value.Equals("-"))
			{
				return value;
			}
			if (value.Contains("."))
			{
				return value;
			}
			// Text that is not a number throws FormatException here.
			var val = System.Convert.ToDouble(value);
			return val.ToString("#,##0.######");
		}

		protected override string ConvertBack (string value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}
	}
}
