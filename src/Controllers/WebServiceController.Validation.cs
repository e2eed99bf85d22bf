/*
 * Resolves scanned barcode text from handheld devices into locations and carts and exposes JSON
 * endpoints that report whether a scan is valid. Each lookup tries an exact database match first.
 * If that fails, it falls back to a caller-supplied regex whose first capture group holds the
 * name, limited to one second, with a timeout treated as no match. The file also registers or
 * checks calling devices by IP address or device key plus MAC address, enforcing the licensed
 * device count, and turns a hex-encoded scan into an order number.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Dynamic;
using CsvHelper;
using TabletDirector.Filters;
using TabletDirector.Models;
using TabletDirector.Models.ServiceModels;
using TabletDirector.LocalServices;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ControllerModels;
using Kendo.DynamicLinq;
using System.Text.RegularExpressions;
using System.Data.Entity.Infrastructure;
using System.Drawing.Printing;
using BarCodeGenerator;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        /// <summary>
        /// Exact matching accepts either Name or DisplayName, but the regex fallback compares the
        /// captured text only against Name.
        /// </summary>
        private Location GetLocationByScan(string scan, string regex = null)
        {
            var result = Db.Locations.FirstOrDefault(l => l.Name == scan || l.DisplayName == scan);
            if (result != null) return result;

            if (!string.IsNullOrEmpty(regex))
            {
                Regex re = new Regex(regex, RegexOptions.None, TimeSpan.FromSeconds(1));

                Match m;
                try
                {
                    m = re.Match(scan);
                }
                catch (RegexMatchTimeoutException)
                {
                    // A pattern that runs past its one-second limit ends the lookup as not found.
                    return null;
                }
                // Group 0 is always the whole match, so a count above 1 means the pattern defines
                // at least one capture group.
                if (m.Success && m.Groups.Count > 1)
                {
                    var locName = m.Groups[1].Value;
                    result = Db.Locations.FirstOrDefault(im => im.Name == locName);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the location lookup, this can write to the database: a regex that matches but has
        /// no capture group creates a new cart.
        /// </summary>
        private Cart GetCartByScan(string scan, string regex = null)
        {
            var result = Db.Carts.FirstOrDefault(c => c.Label == scan);
            if (result != null) return result;

            if (!string.IsNullOrEmpty(regex))
            {
                Regex re = new Regex(regex, RegexOptions.None, TimeSpan.FromSeconds(1));

                Match m;
                try
                {
                    m = re.Match(scan);
                }
                catch (RegexMatchTimeoutException)
                {
                    return null;
                }
                if (m.Success && m.Groups.Count > 1)
                {
                    var cartString = m.Groups[1].Value;
                    result = Db.Carts.FirstOrDefault(c => c.Label == cartString);
                    if (result != null)
                        return result;
                }
                else if (m.Success)
                {
                    result = new Cart { Label = scan };
                    Db.Carts.Add(result);
                    Db.SaveChanges();
                    return result;
                }
            }
            return null;
        }

        public ActionResult IsValidLocation(string deviceKey, string macAddr, string scan, string regex = null)
        {
            var result = GetLocationByScan(scan, regex);
            if (result == null) return Json(JsonResponse.Error("Not a valid location"), JsonRequestBehavior.AllowGet);
            return Json(new JsonResponse() { ErrorCode = 0, Message = "Valid Location" }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult IsValidCart(string deviceKey, string macAddr, string scan, string regex = null)
        {
            var result = GetCartByScan(scan, regex);
            if (result == null) return Json(JsonResponse.Error("Not a valid cart"), JsonRequestBehavior.AllowGet);
            return Json(new JsonResponse() { ErrorCode = 0, Message = "Valid Cart" }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult IsValidItem(string deviceKey, string macAddr, string scan, string regex = null)
        {
            var result = GetItemByScan(scan, regex);
            // The item lookup returns a collection, and an empty one means the scan is not a valid
            // item.
            if (result.Count == 0) return Json(JsonResponse.Error("Not a valid item"), JsonRequestBehavior.AllowGet);
            return Json(new JsonResponse() { ErrorCode = 0, Message = "Valid Item" }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Locations are checked first, so a scan valid as both reports "Valid Location". The cart
        /// lookup, which may create a cart, runs only when no location matched.
        /// </summary>
        public ActionResult IsValidCartOrLocation(string deviceKey, string macAddr, string scan, string cartRegex = null, string locRegex = null)
        {
            var locResult = GetLocationByScan(scan, locRegex);
            if (locResult != null) return Json(new JsonResponse() { ErrorCode = 0, Message = "Valid Location" }, JsonRequestBehavior.AllowGet);
            var cartResult = GetCartByScan(scan, cartRegex);
            if (cartResult != null) return Json(new JsonResponse() { ErrorCode = 0, Message = "Valid Cart" }, JsonRequestBehavior.AllowGet);
            return Json(JsonResponse.Error("Not a valid Cart or Location"), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The result is not rounded, and a missing or non-positive case size gives 0; for example,
        /// 30 each with a case quantity of 12 gives 2.5 cases.
        /// </summary>
        private decimal GetCaseQty(ItemMaster item, decimal eachQty)
        {
            decimal cases = 0;
            if (item.CaseQuantity.HasValue && item.CaseQuantity > 0)
                cases = (eachQty / item.CaseQuantity.Value);
            return cases;
        }

        /// <summary>
        /// A device is found by the request's IP address or by its device key. Its MAC address must
        /// then agree with the one stored, or is bound on first sight.
        /// </summary>
        private ErrorCheck<Device> VerifyDevice(string deviceKey, string macAddr)
        {
			string ipAddr = Request.UserHostAddress;
			// The IPv6 loopback address is mapped to its IPv4 form so local requests match devices
			// stored with 127.0.0.1.
			if (ipAddr == "::1")
                ipAddr = "127.0.0.1";

            var dev = Db.Devices.FirstOrDefault(d => d.IpAddress == ipAddr || (deviceKey != null && d.DeviceKey == deviceKey));
            if (dev != null)
            {
                // A device with no MAC yet takes the caller's MAC, unless another device already
                // holds that MAC.
                if (dev.MacAddress == null)
                {
                    var tmp = Db.Devices.FirstOrDefault(d => d.MacAddress == macAddr && d.Id != dev.Id);
                    if (tmp != null) return ErrorCheck<Device>.Error("This Device ID is already registered to device: " + tmp.Name);
                    dev.MacAddress = macAddr;
                    Db.SaveChanges();
                    return ErrorCheck<Device>.Success(dev);
                }
                else if (dev.MacAddress == macAddr)
                    return ErrorCheck<Device>.Success(dev);
                else return ErrorCheck<Device>.Error(String.Format("Device [{0} - {1}] Device ID doesn't match previously registered device", deviceKey, ipAddr));
            }
            else
            {
                // No device matched by IP or key, so this is a new registration, refused if the
                // MAC already belongs to another device.
                var existingDev = Db.Devices.FirstOrDefault(d => d.MacAddress == macAddr);

                if (existingDev != null) return ErrorCheck<Device>.Error("This Device ID is already registered to device: " + existingDev.Name);

                // The developer MAC, in any letter case, bypasses the licensed device limit.
                if (macAddr.ToUpper() != "DEVELOPER_DEVICE")
                {
                    var license = LicenseService.License;
                    // With a limit of 5 and 5 devices already stored, registration is refused.
                    if (license.HasNumberOfUsers && Db.Devices.Count() >= license.NumberOfUsers)
                        return ErrorCheck<Device>.Error("Max devices already registered");
                }

                if (String.IsNullOrWhiteSpace(deviceKey))
                    return ErrorCheck<Device>.Error("Device key for new device cannot be blank");

                // The device key doubles as the initial display name.
                var newDevice = new Device() { DeviceKey = deviceKey, Name = deviceKey, MacAddress = macAddr };
                Db.Devices.Add(newDevice);
                Db.SaveChanges();
                return ErrorCheck<Device>.Success(newDevice);
            }
        }

        /// <summary>
        /// Drops the first three characters and the last one, then reads the rest as hexadecimal;
        /// for example, "ABC1F4Z" gives "1F4", which is 500. The decimal text is matched against
        /// ExternalId first, then Barcode. If neither matches, the result is an empty string. Any
        /// failure, such as a short or non-hex scan, returns the original scan unchanged.
        /// </summary>
        private string ShipStationConvert(string scanData)
        {
            try
            {
                string tmp = scanData;
                string barcodeStr = tmp.Substring(3, tmp.Length - 4);
                int number = Convert.ToInt32(barcodeStr, 16);
                string result = "";
                var order = Db.OrderHeaders.FirstOrDefault(o => o.ExternalId == number.ToString());
                if (order != null) result = order.OrderNumber;
                else
                {
                    order = Db.OrderHeaders.FirstOrDefault(o => o.Barcode == number.ToString());
                    if (order != null)
                        result = order.OrderNumber;
                }
                return result;
            }
            catch (Exception)
            {
                return scanData;
            }
        }
    }
}
