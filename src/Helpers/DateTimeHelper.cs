using System;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Helpers
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// Converts a UTC time into the site's time zone (AppSettings.TimeZone); with no zone set the
        /// time is returned as given.
        /// </summary>
        public static DateTime ConvertToTimeZone(DateTime dateTime, AppSettings settings)
        {
            if (string.IsNullOrEmpty(settings.TimeZone))
            {
                return dateTime;
            }
            var timeZone = TimeZoneInfo.FindSystemTimeZoneById(settings.TimeZone);
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc), timeZone);
        }
    }
}
