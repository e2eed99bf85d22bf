/*
 * Enforces licensing on MVC actions using a CryptoLicense that earlier request handling stores in
 * HttpContext.Items under "license". LicenseCheckAttribute records in TempData whether the license
 * is valid and which features are on. It also redirects to the license page when no valid version
 * is found and sets an expiry notice. LicenseItemCheck guards a single feature per action.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web.Mvc;
using TabletDirector.Controllers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using LogicNP.CryptoLicensing;
namespace TabletDirector.Filters
{
    public class LicenseCheckAttribute : ActionFilterAttribute, IActionFilter
    {
        /// <summary>
        /// When the code fails the version check, the license still counts as valid only if its raw
        /// status equals this value.
        /// </summary>
        private const int InvalidVersionStatusValue = 134217725;

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // The database maintenance controller bypasses every check below.
            if (filterContext.Controller.GetType() == typeof(DatabaseMaintenanceController))
            {
                return;
            }

            string hostName = filterContext.HttpContext.Request.Url.Host;

            MasterDataContext masterContext = new MasterDataContext();


            var site = masterContext.Sites.FirstOrDefault(s => s.HostName == hostName || s.IsStandalone);

            DataContext context;

            // A hosted site uses its own connection string from the master database, and a
            // standalone site uses the configured DataContext entry.
            if (!site.IsStandalone)
            {
                context = new DataContext(site.ConnectionString);
            }
            else
            {
                context = new DataContext(ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString);
            }

            // Starts as true and is only overwritten when a license code exists and the URL does
            // not mention /license.
            filterContext.Controller.TempData["LicenseValid"] = true;
            CryptoLicense license = (CryptoLicense)filterContext.HttpContext.Items["license"];

            bool validVersion = false;
            if (!string.IsNullOrEmpty(license.LicenseCode))
            {
                
                // The case-insensitive /license test returns before the version check, so the
                // license page stays reachable.
                if (filterContext.HttpContext.Request.RawUrl.ToLower().Contains("/license"))
                {
                    return;
                }

                validVersion = LicenseService.IsLicenseCodeValidForVersion(license.LicenseCode);
                
                if (validVersion)
                {
                    filterContext.Controller.TempData["LicenseValid"] = license.Status == LicenseStatus.Valid;
                }
                else
                {
                    filterContext.Controller.TempData["LicenseValid"] = (int)license.Status == InvalidVersionStatusValue;
                }
            }


            // validVersion is false here either when there is no code or when the version check
            // failed. LicenseController is not redirected, which avoids a redirect loop, but it
            // still gets the notice.
            if (!validVersion && !filterContext.HttpContext.Request.RawUrl.ToLower().Contains("/license"))
            {
                filterContext.Controller.TempData["LicenseInfo"] = "No valid license found";
                if (filterContext.Controller.GetType() != typeof (LicenseController))
                {
                    filterContext.Result = new RedirectResult("~/License");
                }
                return;
            }

            filterContext.Controller.TempData["InventoryEnabled"] =
                license.IsFeaturePresent(LicenseFeatures.Feature9, false);
            filterContext.Controller.TempData["PrePickEnabled"] =
                license.IsFeaturePresent(LicenseFeatures.Feature6, false);


            // With a usage limit of 45 days or fewer, the remaining days are always shown. With a
            // longer limit, a notice appears only in the last 30 days; for example, a limit of 90
            // with 20 days remaining gives "License expires in 20 days".
            if (license.IsEvaluationLicense() && license.HasMaxUsageDays)
            {
                if (license.MaxUsageDays <= 45)
                {
                    filterContext.Controller.TempData["LicenseInfo"] = license.RemainingUsageDays + " days remaining on license";
                }
                else if (license.RemainingUsageDays <= 30)
                {
                    filterContext.Controller.TempData["LicenseInfo"] = "License expires in " + license.RemainingUsageDays +  " days";
                }
                
            }
            else if (license.HasDateExpires)
            {
                // TimeSpan.Days truncates toward zero, so 45.9 days left gives 45, and a passed
                // date gives zero or a negative count, which also meets the 45-day test.
                int days = (license.DateExpires - DateTime.UtcNow).Days;
                if (days <= 45)
                {
                    filterContext.Controller.TempData["LicenseInfo"] = days + " days remaining in on license";
                }
                else if (days <= 30)
                {
                    filterContext.Controller.TempData["LicenseInfo"] = "License expires in " + days + " days";
                }
                
            }
            
        }

    }

    public class LicenseItemCheck : ActionFilterAttribute
    {
        private LicenseFeature _feature;

        public LicenseItemCheck(LicenseFeature feature)
        {
            _feature = feature;
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            CryptoLicense license = (CryptoLicense) filterContext.HttpContext.Items["license"];
            if (!license.IsFeaturePresent(_feature))
            {
                // The alertError value in this URL is what AlertAttribute copies into
                // ViewBag.AlertError on the home page.
                filterContext.Result = new RedirectResult("~/Home/Index?alertError=Feature Not Licensed");
            }
        }
    }
}
