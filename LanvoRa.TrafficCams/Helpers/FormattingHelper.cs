/*
 * Text helpers: one turns blank strings into null, the other writes a TimeSpan as a number with
 * its largest fitting unit.
 */
using System;

namespace LanvoRa.TrafficCams.Helpers
{
    public static class FormattingHelper
    {
        public static string TrimToNull(this string s)
        {
            // Null stays null, whitespace-only input becomes null, and anything else is trimmed: "
            // a " gives "a".
            if (s != null)
            {
                s = s.Trim();
                if (string.IsNullOrEmpty(s))
                {
                    s = null;
                }
            }
            return s;
        }

        public static string FormatTimeSpan(this TimeSpan timeSpan)
        {
            // The first unit whose total exceeds 1 wins, rounded to two places: 100 minutes gives
            // "1.67 hours", and exactly 1 gives the bare unit name. Under a minute, zero or
            // negative falls to seconds, so -2 hours gives "-7200 seconds".
            if (timeSpan.TotalDays > 1)
            {
                return Math.Round(timeSpan.TotalDays, 2) + " days";
            }
            else if (timeSpan.TotalDays == 1)
            {
                return "day";
            }
            else if (timeSpan.TotalHours > 1)
            {
                return Math.Round(timeSpan.TotalHours, 2) + " hours";
            }
            else if (timeSpan.TotalHours == 1)
            {
                return "hour";
            }
            else if (timeSpan.TotalMinutes > 1)
            {
                return Math.Round(timeSpan.TotalMinutes, 2) + " minutes";
            }
            else if (timeSpan.TotalMinutes == 1)
            {
                return "minute";
            }
            else if (timeSpan.TotalSeconds == 1)
            {
                return "second";
            }
            else
            {
                return Math.Round(timeSpan.TotalSeconds, 2) + " seconds";
            }
        }
    }
}
