/*
 * Serves order-verification data and order barcodes to devices over HTTP. GetVerifyLines checks
 * the device and its shipping location, loads the picked lines of one order, and maps them with
 * AutoMapper into SmVerifyLine objects returned as JSON. GetBase64Image looks up an order by
 * number and returns a Code128 PNG of its barcode text as a base64 string. Both GetBarcode
 * overloads draw the image into an in-memory stream, and the OrderHeader overload also chooses the
 * barcode text. JoinCarts builds one label from the distinct carts holding an order's lines.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using AutoMapper;
using br.com.arcnet.barcodegenerator;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ServiceModels;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        /// <summary>
        /// Joins the distinct labels of the carts holding the order's lines, so lines on carts A, A
        /// and B give "A, B", and lines with no cart are skipped.
        /// </summary>
        private string JoinCarts(OrderHeader oh)
        {
            try
            {
                char[] delims = { ',', ' ' };
                string label = string.Join(", ",oh.OrderDetails.Where(d => d.CurrentCart != null).Select(d => d.CurrentCart.Label).Distinct());

                // Trims trailing commas and spaces, such as those from a last label that ends in a
                // space or comma.
                return label.TrimEnd(delims);
            }
            catch (Exception e)
            {
                // Any exception, for example from loading the lines, is logged and yields an empty
                // label rather than failing the caller.
                Logger.ErrorException("Error Joining Cart Labels",e);
                return "";
            }
        }

        /// <summary>
        /// Errors come back as a JsonResponse error, but success returns a bare JSON array of
        /// lines, so clients must handle both shapes.
        /// </summary>
        public ActionResult GetVerifyLines(string deviceKey, string macAddr, int orderHeaderId)
        {
            ErrorCheck<Device> checkDevice = VerifyDevice(deviceKey, macAddr);
            if (checkDevice.HasError)
            {
                return Json(JsonResponse.Error(checkDevice.ErrorMessage), JsonRequestBehavior.AllowGet);
            }

            Device device = checkDevice.Data;
            // Only devices whose location is of the Ship type may verify; a device with no
            // location is refused too.
            if (device.Location == null || device.Location.LocType != LocationType.Ship)
            {
                return Json(JsonResponse.Error("Device is not assigned to a Shipping Location"), JsonRequestBehavior.AllowGet);
            }

            // The mapping configuration is built again on every request.
            var mapper = new MapperConfiguration(cfg => {
            cfg.CreateMap<OrderDetail,SmVerifyLine>()
                .ForMember(dest => dest.OrderDetailId, opt => { opt.MapFrom(src => src.Id); })
                .ForMember(dest => dest.OrderNumber, opt => { opt.MapFrom(src => src.OrderHeader.OrderNumber); })
                .ForMember(dest => dest.CartLabel, opt => { opt.MapFrom(src => src.CurrentCart.Label); })
                .ForMember(dest => dest.ItemNumber, opt => { opt.MapFrom(src => src.ItemMaster.ItemNumber); })
                .ForMember(dest => dest.ItemDescription, opt => { opt.MapFrom(src => src.ItemMaster.ItemDescription); })
                .ForMember(dest => dest.ItemRequiresLot, opt => { opt.MapFrom(src => src.ItemMaster.RequireLotNumber); })
                .ForMember(dest => dest.ItemRequiresSerial, opt => { opt.MapFrom(src => src.ItemMaster.RequireSerialNumber); })
                .ForMember(dest => dest.ImageUrl, opt => { opt.MapFrom(src => src.ItemMaster.ImageUrl); })
                .ForMember(dest => dest.Status, opt => { opt.MapFrom(src => src.VerifyStatus); })
                .ForMember(dest => dest.ItemAliases, opt => { opt.MapFrom(src => src.ItemMaster.ItemAliases); })
                .ForMember(dest => dest.PickQuantity, opt => { opt.MapFrom(src => src.OrderDetailPicks.Sum(odp => odp.Quantity)); })
                .ForMember(dest => dest.LotNumbers, opt => { opt.MapFrom(src => src.OrderDetailLotSerials); })
                .ForMember(dest => dest.Notes, opt => { opt.MapFrom(src => src.Notes); })
                ;

            cfg.CreateMap<ItemAlias, string>().ConvertUsing(ia => ia.Value);

            // A lot entry shows its lot number, falls back to its serial number, and is empty when
            // both are empty.
            cfg.CreateMap<OrderDetailLotSerial, SmVerifyLot>().ConvertUsing(lot => new SmVerifyLot
            {
                LotNumber = !string.IsNullOrEmpty(lot.LotNumber)?lot.LotNumber:(!string.IsNullOrEmpty(lot.SerialNumber)?lot.SerialNumber:""),
                Quantity = lot.Quantity
            });
            }).CreateMapper();

            List<OrderDetail> detailList = new List<OrderDetail>();

            // Only lines with at least one pick are sent. Unverified lines come first, grouped by
            // cart label and then line number, so the device starts with the work still to do.
            List<OrderDetail> details1 = (from od in Db.OrderDetails
                where od.OrderHeaderId == orderHeaderId && (int)od.VerifyStatus == (int)OrderDetailVerifyStatus.Unverified
                      && od.OrderDetailPicks.Count > 0
                orderby od.CurrentCart.Label, od.LineNumber
                select od).ToList();

            detailList.AddRange(details1);

            // All other statuses follow, ordered by status and then line number, so the two
            // queries together cover every picked line once.
            List<OrderDetail> details2 = (from od in Db.OrderDetails
                where od.OrderHeaderId == orderHeaderId && (int)od.VerifyStatus != (int) OrderDetailVerifyStatus.Unverified
                      && od.OrderDetailPicks.Count > 0
                orderby od.VerifyStatus, od.LineNumber
                select od).ToList();

            detailList.AddRange(details2);

            List<SmVerifyLine> smLines = mapper.Map<List<OrderDetail>, List<SmVerifyLine>>(detailList);

            return Json(smLines, JsonRequestBehavior.AllowGet);
        }

        public ActionResult GetBase64Image(string deviceKey, string macAddr, string data)
        {
            ErrorCheck<Device> checkDevice = VerifyDevice(deviceKey, macAddr);
            if (checkDevice.HasError)
            {
                return Json(JsonResponse.Error(checkDevice.ErrorMessage), JsonRequestBehavior.AllowGet);
            }

            if (string.IsNullOrWhiteSpace(data))
            {
                return Json(JsonResponse.Error("Blank string not allowed"), JsonRequestBehavior.AllowGet);
            }

            // The order number is matched exactly, and the first match is used if several orders
            // share it.
            OrderHeader order = Db.OrderHeaders.FirstOrDefault(o => o.OrderNumber == data);

            if (order == null)
            {
                return Json(JsonResponse.Error("Could not find order"), JsonRequestBehavior.AllowGet);
            }

            string orderBarcode = "";
            // An order with no stored barcode uses its order number as the barcode text.
            if (string.IsNullOrEmpty(order.Barcode))
            {
                orderBarcode = order.OrderNumber;
            }
            else
            {
                orderBarcode = order.Barcode;
            }

            // In ShipStation mode the text is wrapped as ^#^…^. A string ignores the X format, so
            // order 1001 becomes ^#^1001^.
            if (Settings.IsShipStation)
            {
                orderBarcode = $"^#^{orderBarcode:X}^";
            }

            string b = GetBarcode(orderBarcode);

            // The base64 PNG is returned as plain content, not JSON, unlike the error responses
            // above.
            return Content(b);
        }

    /// <summary>
    /// Renders data as a Code128 image, saves it as PNG into memory and returns the bytes in
    /// base64.
    /// </summary>
    private string GetBarcode(string data)
        {
            Barcode br = new Barcode(data, TypeBarcode.Code128);
            br.Encode(TypeBarcode.Code128, data);
            var fs = new System.IO.MemoryStream();
            br.SaveImage(fs, SaveTypes.PNG);
            string base64String = Convert.ToBase64String(fs.ToArray());
            fs.Close();

            return base64String;
        }


        /// <summary>
        /// Uses the same barcode text rules as GetBase64Image, falling back to the order number and
        /// applying the ShipStation wrapping, then renders it the same way as the string overload.
        /// </summary>
        private string GetBarcode(OrderHeader order)
        {
            string orderBarcode = "";
            if (string.IsNullOrEmpty(order.Barcode))
            {
                orderBarcode = order.OrderNumber;
            }
            else
            {
                orderBarcode = order.Barcode;
            }

            if (Settings.IsShipStation)
            {
                orderBarcode = $"^#^{orderBarcode:X}^";
            }


            Barcode br = new Barcode(orderBarcode, TypeBarcode.Code128);
            br.Encode(TypeBarcode.Code128, orderBarcode);
            var fs = new System.IO.MemoryStream();
            br.SaveImage(fs, SaveTypes.PNG);
            string base64String = Convert.ToBase64String(fs.ToArray());
            fs.Close();
            
            return base64String;
        }       
    }
}
