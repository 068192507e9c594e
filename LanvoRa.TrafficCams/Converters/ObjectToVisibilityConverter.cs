/*
 * Turns a bound value into a Visibility: a non-null value shows the element and null collapses it,
 * and IsInverted swaps the two so an element can appear only when the value is missing.
 */
namespace LanvoRa.TrafficCams.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class ObjectToVisibilityConverter : IValueConverter
    {
        public bool IsInverted
        {
            get;
            set;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only null counts as absent, so an empty string or a zero still yields Visible.
            var isVisible = value != null;

            if (this.IsInverted)
            {
                isVisible = !isVisible;
            }

            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
