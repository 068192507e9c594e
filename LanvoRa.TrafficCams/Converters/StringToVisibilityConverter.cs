/*
 * Turns a string into a Visibility: null, empty or whitespace-only text collapses the element, and
 * any other text shows it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace LanvoRa.TrafficCams.Converters
{
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a string becomes null here, so it also collapses the element.
            string stringValue = value as string;
            return stringValue == null || string.IsNullOrEmpty(stringValue.Trim())
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        /// <summary>
        /// The converter works one way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
