/*
 * Maps a nullable boolean to an Android view state in reverse: only an explicit false makes the
 * view Visible, while true and null both leave it Gone.
 */
using Android.Content;
using Android.Views;
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;
namespace MelbeTo.Core.Converters
{
    public class BooleanVisibilityNegativeValueConverter : MvxValueConverter<bool?, ViewStates>
    {
        protected override ViewStates Convert(bool? value, Type targetType, object parameter, CultureInfo culture)
        {
            ViewStates returnViewState = ViewStates.Gone;
            // Null fails HasValue and stays Gone, so an unset value hides the view.
            if (value.HasValue && value == false)
            {
                returnViewState = ViewStates.Visible;
            }
            return returnViewState;
        }


    }
}
