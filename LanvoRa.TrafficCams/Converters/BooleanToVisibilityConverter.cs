/*
 * Converts a bound bool into Visibility, one way only: true gives Visible and false gives
 * Collapsed, and IsInverted swaps the two.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace LanvoRa.TrafficCams.Converters
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public bool IsInverted { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool; null or any other type throws on this cast.
            bool newValue = (bool)value;
            if (IsInverted)
            {
                newValue = !newValue;
            }

            // Example: with IsInverted set, true becomes false and yields Collapsed.
            return newValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
