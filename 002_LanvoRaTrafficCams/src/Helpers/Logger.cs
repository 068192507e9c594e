/*
 * Offers static logging calls that have no effect: Log and Clear do nothing, and Text is always
 * null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LanvoRa.TrafficCams.Helpers
{
	public static class Logger
	{
		public static string Text
		{
			get 
			{
				return null;
            }
		}

		public static void Log(string format, params object[] args)
		{
		}

		public static void Clear()
		{
		}
	}
}
