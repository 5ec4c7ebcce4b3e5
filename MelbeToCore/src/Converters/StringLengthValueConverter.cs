/*
 * Reports the character count of a bound string, treating null as empty so null yields zero.
 */
using System;
using MvvmCross.Platform.Converters;
using System.Globalization;

namespace MelbeTo.Core.Converters
{
	public class StringLengthValueConverter : MvxValueConverter<string>
	{
		protected override object Convert (string value, Type targetType, object parameter, CultureInfo culture)
		{
			value = value ?? string.Empty;
			return value.Length;
		}
	}
}
