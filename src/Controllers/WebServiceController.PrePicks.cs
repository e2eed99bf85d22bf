/*
 * Serves the tablet's pre-pick workflow through two JSON endpoints that share the Db context.
 * GetPrePicks turns a user id into zone ids and calls PrePickService.BuildAvailablePrePicks. It
 * then reads in-process pre-pick lines in those zones, sorts them and maps them to SmPrePick.
 * CompletePrePick checks a scanned pre-pick location against an order line before linking the two
 * and saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using AutoMapper;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ServiceModels;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        /// <summary>
        /// Returns prepicks
        /// </summary>
        /// <param name="userId">Filter to zones assigned to this user</param>
        /// <returns>JSON containing either error or list of SmPrePick</returns>
        public ActionResult GetPrePicks(int? userId)
        {
            List<int> userZoneIds = null;

            if (userId.HasValue)
            {
                userZoneIds = Db.UserZones.Where(uz => uz.UserId == userId).Select(uz => uz.ZoneId).ToList();
            }
            // userZoneIds is null only when no userId was sent; a user with no zone rows gets an
            // empty list and carries on past this check.
            if (userZoneIds == null)
            {
               return Json(JsonResponse.Error("User is not assigned to any zones"), JsonRequestBehavior.AllowGet);
            }

            // Runs before the query below, so the OrderDetails read there reflect whatever this
            // call has changed.
            PrePickService.BuildAvailablePrePicks(userZoneIds, null);

            // Lines whose home location has no zone are returned to every user. Sorting is by
            // order sequence, then pick sequence within an order, so order 1 at pick sequence 9
            // comes before order 2 at pick sequence 3.
            var query = Db.OrderDetails.Where(od => od.PrePickStatus == OrderDetailPrePickStatus.InProcess
                && od.HomeLocation != null && (userZoneIds.Contains((int)od.HomeLocation.ZoneId) || od.HomeLocation.ZoneId == null))
                .OrderBy(od => od.OrderHeader.Sequence).ThenBy(od => od.HomeLocation.PickSequence);

            // The mapper is built on every request. Members not configured here are left to
            // AutoMapper's same-name matching.
            var mapper = new MapperConfiguration(cfg => {
            cfg.CreateMap<OrderDetail, SmPrePick>()
                .ForMember(dest => dest.OrderDetailId, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.HomeLocation, opt => opt.MapFrom(src => src.HomeLocation.Name))
                .ForMember(dest => dest.HomeLocationDisplay, opt => opt.MapFrom(src => src.HomeLocation.DisplayName))
                .ForMember(dest => dest.ItemNumber, opt => opt.MapFrom(src => src.ItemMaster.ItemNumber))
                .ForMember(dest => dest.ItemDescription, opt => opt.MapFrom(src => src.ItemMaster.ItemDescription))
                .ForMember(dest => dest.OrderNumber, opt => opt.MapFrom(src => src.OrderHeader.OrderNumber))
                .ForMember(dest => dest.CustomerName, opt => opt.MapFrom(src => src.OrderHeader.CustomerName))
                .ForMember(dest => dest.ItemAliases, opt => opt.MapFrom(src => src.ItemMaster.ItemAliases))
                .ForMember(dest => dest.Notes, opt => opt.MapFrom(src => src.Notes));

            // Turns each ItemAlias into its Value, so ItemAliases becomes a list of strings.
            cfg.CreateMap<ItemAlias, string>().ConvertUsing(a => a.Value);
            }).CreateMapper();

            var smOrderDetails = mapper.Map<List<OrderDetail>, List<SmPrePick>>(query.ToList());

            // An empty result is reported as an error rather than as an empty JSON list.
            if (smOrderDetails == null || smOrderDetails.Count == 0)
            {
                return Json(JsonResponse.Error("No PrePicks found"), JsonRequestBehavior.AllowGet);
            }

            return Json(smOrderDetails, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Web service end point for Pre-Pick Complete
        /// </summary>
        /// <returns>JSON Success or Error</returns>
        [HttpPost]
        public ActionResult CompletePrePick(SmPrePickComplete complete)
        {
            // The scanned text may match either the Name or the DisplayName, but only of a
            // PrePick-type location. The first match is taken.
            var location = Db.Locations.FirstOrDefault(l => (l.Name == complete.PrePickLocation || l.DisplayName == complete.PrePickLocation) && l.LocType == LocationType.PrePick);
            if (location == null)
            {
                return Json(JsonResponse.Error("Invalid Pre Pick Location"), JsonRequestBehavior.AllowGet);
            }
            var orderDetail = Db.OrderDetails.FirstOrDefault(od => od.Id == complete.OrderDetailId);
            if (orderDetail == null)
            {
                return Json(JsonResponse.Error("Order Line Doesn't exist"), JsonRequestBehavior.AllowGet);
            }
            // The item must be one of those homed at this pre-pick location's home location.
            if (!location.HomeLocation.HomeForItems.Contains(orderDetail.ItemMaster))
            {
                return Json(JsonResponse.Error("Incorrect Pre-Pick location for this item"), JsonRequestBehavior.AllowGet);
            }
            // Any linked line still short of Complete or Packed means the location is in use.
            if (location.PickOrderDetails.Any(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed))
            {
                return Json(JsonResponse.Error("Pre-Pick Location is already allocated to another order"), JsonRequestBehavior.AllowGet);
            }
            // All three changes are saved together by the single SaveChanges call.
            orderDetail.PrePickStatus = OrderDetailPrePickStatus.Complete;
            orderDetail.PickLocationId = location.Id;
            location.PrePickAllocated = false;
            Db.SaveChanges();
            return Json(JsonResponse.Success(), JsonRequestBehavior.AllowGet);
        }
    }
}
