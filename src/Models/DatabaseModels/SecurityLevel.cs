/*
 * Orders access levels None 0, View 1, Edit 2, so a higher value grants more.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;
using System.Web.Mvc;

namespace TabletDirector.Models.DatabaseModels
{
    public enum SecurityLevel
    {
        None,
        View,
        Edit
    }
}
