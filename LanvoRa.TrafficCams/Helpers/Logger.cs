/*
 * Keeps what the app logs, for the log page: Log appends the formatted line, Text returns all of
 * it, and Clear empties it. Calls come from any thread.
 */
using System.Text;
using System.Windows;

namespace LanvoRa.TrafficCams.Helpers
{
	public static class Logger
	{
		private static readonly StringBuilder _text = new StringBuilder();

		public static string Text
		{
			get 
			{
				lock (_text)
				{
					return _text.ToString();
				}
            }
		}

		public static void Log(string format, params object[] args)
		{
			lock (_text)
			{
				_text.AppendLine(args.Length > 0 ? string.Format(format, args) : format);
			}
		}

		public static void Clear()
		{
			lock (_text)
			{
				_text.Length = 0;
			}
		}
	}
}
