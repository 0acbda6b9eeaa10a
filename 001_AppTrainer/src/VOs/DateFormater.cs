/*
 * Static helpers that format a DateTime with .NET standard format strings under the current
 * culture. They also build a fixed-pattern timestamp to the minute.
 */
using System;

namespace AppTrainer.VOs
{
    public class DateFormater
    {
        public static string GetDate(DateTime d)
        {
            return d.ToString("d");
        }

        public static string GetTime(DateTime d)
        {
            return d.ToString("t");
        }

        public static string GetDateTime(DateTime d)
        {
            return d.ToString("g");
        }
        
        public static string GetLongDate(DateTime d)
        {
            return d.ToString("D");
        }

        /// <summary>
        /// Writes year-month-day, a literal T, then hours and minutes. The colon is escaped so the
        /// culture's time separator never replaces it, and seconds and offset are left out.
        /// </summary>
        public static string ToIso8601String(DateTime d)
        {
            return d.ToString("yyyy-MM-ddTHH\\:mm");
        }
    }
}
