/*
 * Maps a boolean binding value to one of two objects set on the converter: Off for false and On
 * for true.
 */
using System.Windows;
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace LanvoRa.TrafficCams.Converters
{
	public class ToggleConverter : IValueConverter
	{
		public object Off { get; set; }
		public object On { get; set; }

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// value must be a boxed bool. Null or any other type makes this cast throw.
			bool check = (bool)value;

			if (check == false)
				return Off;

			return On;
		}

		/// <summary>
		/// Converting back always throws, so a two-way binding through this converter fails on
		/// update.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
