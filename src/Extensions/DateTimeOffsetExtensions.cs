using System;
using System.Globalization;

namespace GitHub.Extensions
{
    public static class DateTimeOffsetExtensions
    {
        /// <summary>
        /// How long ago the moment was, in the largest whole unit: "just now", "5 minutes ago",
        /// "yesterday", "3 weeks ago", "2 years ago". A moment in the future reads "just now".
        /// </summary>
        public static string ToFriendlyDate(this DateTimeOffset date)
        {
            var ago = DateTimeOffset.Now - date;

            if (ago.TotalMinutes < 1)
                return "just now";
            if (ago.TotalHours < 1)
                return Plural((int)ago.TotalMinutes, "minute");
            if (ago.TotalDays < 1)
                return Plural((int)ago.TotalHours, "hour");
            if (ago.TotalDays < 2)
                return "yesterday";
            if (ago.TotalDays < 14)
                return Plural((int)ago.TotalDays, "day");
            if (ago.TotalDays < 60)
                return Plural((int)(ago.TotalDays / 7), "week");
            if (ago.TotalDays < 365)
                return Plural((int)(ago.TotalDays / 30), "month");
            return Plural((int)(ago.TotalDays / 365), "year");
        }

        static string Plural(int count, string unit)
        {
            return String.Format(CultureInfo.CurrentCulture, "{0} {1}{2} ago", count, unit, count == 1 ? "" : "s");
        }
    }
}
