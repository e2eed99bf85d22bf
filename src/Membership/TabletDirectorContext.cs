using System;
using System.Web;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Membership
{
    public class TabletDirectorContext
    {
        public static TabletDirectorContext _ => new TabletDirectorContext();

        public TimeZoneInfo UserTimeZone =>
            TimeZoneInfo.FindSystemTimeZoneById(((AppSettings)HttpContext.Current.Items["settings"]).TimeZone);
    }
}
