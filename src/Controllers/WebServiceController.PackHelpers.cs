/*
 * Nested helper classes hold values set through their public fields and expose one method each,
 * which uses those values. PackingCompleteLogger writes a single packing-complete history record
 * to the database of the site reached through its request. The other classes act as predicates on
 * one shipping box or box item at a time, matching by open status, device key and item
 * identifiers.
 */
using System;
using System.Web.Mvc;
using System.Data.Entity;
using AutoMapper;
using TabletDirector.Filters;
using TabletDirector.Helpers;
using TabletDirector.Models;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Models.ViewModels;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        private sealed class PackingCompleteLogger
        {
            public PackingComplete orderComplete;
            public adx request;

            /// <summary>
            /// Opens a DataContext on the connection string reached through request, adds one
            /// HistoryLog and saves it; the timestamp is the current UTC time converted with the
            /// settings reached through request.
            /// </summary>
            internal void WriteHistoryLog()
            {
                using (DataContext db = new DataContext(request.gjy.gjx.site.ConnectionString))
                {
                    var log = new HistoryLog()
                    {
                        OrderNumber = orderComplete.OrderNumber,
                        Type = HistoryLogRecordType.PackingComplete,
                        RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, request.gjy.gjx.Settings),
                        Device = request.dev.Name,
                        User = request.dev.LastUserName,
                        CustomField1 = orderComplete.CustomField1,
                        CustomField2 = orderComplete.CustomField2,
                        CustomField3 = orderComplete.CustomField3,
                        CustomField4 = orderComplete.CustomField4,
                        CustomField5 = orderComplete.CustomField5.ToString(),
                        Attributes = orderComplete.HostId
                    };
                    db.HistoryLogs.Add(log);
                    // Saving inside the using block commits the record before the context is
                    // disposed.
                    db.SaveChanges();
                }
            }
        }

        private sealed class OpenBoxByDeviceFilter
        {
            public string deviceKey;

            internal bool IsOpenBoxForDevice(ShippingBox sb2)
            {
                // Uppercasing both sides makes the device match case-insensitive: "tab1" matches a
                // box on "TAB1".
                return sb2.Status == ShippingBoxStatus.Open && sb2.Device.ToUpper() == deviceKey.ToUpper();
            }
        }

        private sealed class ShippingBoxItemContext
        {
            public int orderDetailId;
            public string deviceKey;
            public string lotNumber;
            public string serialNumber;

            internal bool IsOpenBoxOnDevice(ShippingBox b)
            {
                // Unlike IsOpenBoxForDevice, this device comparison is exact, so "tab1" does not
                // match "TAB1".
                return b.Status == ShippingBoxStatus.Open && b.Device == deviceKey;
            }
        }

        private sealed class MatchingItemFilter
        {
            public OrderDetail od;
            public ShippingBoxItemContext itemContext;

            internal bool IsMatchingItem(ShippingBoxItem sbi)
            {
                // All three must be equal; string == compares ordinally, so a null lot or serial
                // matches only null.
                return sbi.OrderDetailId == od.Id && sbi.LotNumber == itemContext.lotNumber && sbi.SerialNumber == itemContext.serialNumber;
            }
        }
    }
}
