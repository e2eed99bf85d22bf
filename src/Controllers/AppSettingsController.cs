/*
 * Serves the administration pages for application-wide settings, custom field labels and
 * presentation colors, all stored in a per-site database. The constructor finds the site for the
 * request host in the master data and opens a DataContext on that site's connection string; every
 * action then reads and writes through that one context, and Dispose releases it. Settings edits
 * enforce rules that tie inventory tracking, allocation method and unit-of-measure options
 * together. The label pages pad the form with unsaved placeholder labels and save non-empty inputs
 * back by field number, while the color pages seed one default row per PresentationColor value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using Microsoft.AspNet.Identity;
using TabletDirector.Services;
using Newtonsoft.Json;
using TabletDirector.Models.Enums;
using System.Configuration;
using System.Data.Entity;

namespace TabletDirector.Controllers
{
    public class AppSettingsController : BaseController
    {
        /// <summary>
        /// Per-request tenant database, created in the constructor from the resolved site rather
        /// than taken as injected.
        /// </summary>
        DataContext Db { get; set; }
        private LicenseService LicenseService { get; set; }
        private IInventoryService InventoryService { get; set; }
        ISecurity SecurityService { get; set; }

        public AppSettingsController(DataContext _db,
            LicenseService licenseService,
            IInventoryService invService,
            ISecurity security)
        {
            // The request host is the key used to choose the tenant site when the master data
            // holds more than one.
            string hostName = System.Web.HttpContext.Current.Request.Url.Host;
            var mdc = new MasterDataContext();
            Site site;
            // With several sites the host must match one exactly; with one site it is used
            // whatever the host.
            if(mdc.Sites.Count() > 1)
            {
                site = mdc.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (site == null)
                {
                    // An unknown host ends the request with a 500 and an explanatory status text,
                    // and the constructor returns before any field is assigned.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = "This site [" + hostName + "] is not yet setup.  Contact your support administrator.";
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                site = mdc.Sites.FirstOrDefault();
            }

            // A standalone site takes its connection string from the "DataContext" entry in the
            // application config instead of the stored value; only the loaded object is changed
            // here, and nothing is saved to the master data.
            if (site.IsStandalone)
            {
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
            Db = new DataContext(site.ConnectionString);
            LicenseService = licenseService;
            InventoryService = invService;
            SecurityService = security;
        }

        [RolePermission]
        public ActionResult Edit()
        {
            // The same settings row is loaded as the view model and again into ViewBag.Settings.
            AppSettings settings = Db.AppSettings.FirstOrDefault();
            ViewBag.InventoryEnabled = LicenseService.IsFeatureEnabled(LicenseFeature.ModuleInventory);
            ViewBag.TimeZones = TimeZoneInfo.GetSystemTimeZones();
            bool canEdit = false;
            string userId = this.HttpContext.User.Identity.GetUserId();
            // Editing is allowed only when the user's level for APPSETTINGS/EDIT is exactly Edit;
            // any other level leaves the page read-only through ViewBag.CanEdit.
            if (this.SecurityService.GetSecurityLevel(userId, "APPSETTINGS", "EDIT") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            ViewBag.EnabledFeatures = this.LicenseService.GetEnabledFeatures();
            ViewBag.Settings = Db.AppSettings.First();
            return View(settings);
        }

        [HttpPost]
        [RolePermission]
        public ActionResult Edit(AppSettings settings)
        {
            // An invalid model is shown again directly, without the ViewBag data the GET action
            // fills.
            if (!ModelState.IsValid)
            {
                return View(settings);
            }

            // The Inventory and MinimumGrabs allocation methods depend on tracked stock, so they
            // are refused when tracking is off and the error travels as a query value on the
            // redirect.
            if (!settings.TrackInventory)
            {
                if (settings.AllocationMethod == AllocationMethod.Inventory || settings.AllocationMethod == AllocationMethod.MinimumGrabs)
                {
                    return RedirectToAction("Edit", new { error = "Cannot use inventory-based allocation rule when inventory is not tracked." });
                }
            }

            // Tracking inventory forces both reporting of quantities and storage of inventory
            // records on, whatever the form sent.
            if (settings.TrackInventory)
            {
                settings.ReportInventoryQuantities = true;
                settings.StoreInventoryRecords = true;
            }

            // Turning off multiple units of measure clears the three display-case flags on every
            // group; the context tracks these changes, so the one SaveChanges below stores them
            // together with the settings.
            if (!settings.MultipleUOM)
            {
                foreach (var group in Db.Groups)
                {
                    group.ManageInventoryDisplayCase = false;
                    group.CycleCountDisplayCase = false;
                    group.ReplenishmentDisplayCase = false;
                }
            }

            // Marking the posted object Modified writes all of its columns, so any field missing
            // from the form is saved as its default value.
            Db.Entry(settings).State = System.Data.Entity.EntityState.Modified;
            Db.SaveChanges();
            return RedirectToAction("Edit", new { success = "Settings Saved" });
        }

        public ActionResult CustomLabels()
        {
            // Relies on the request items holding an AppSettings under "settings"; its report page
            // size is handed to the view as a string.
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();
            return View();
        }

        public ActionResult GetCustomLabels()
        {
            // Flattens each label for the grid: the enum type becomes its name and the field
            // number becomes a column name, so Field 3 gives "CustomField3".
            var labels = Db.CustomFieldLabels.Select(c => new CustomLabelDisplay()
                {
                    Id= c.Id,
                    FieldType = c.FieldType.ToString(),
                    DisplayName = c.DisplayName,
                    Field = "CustomField" + c.Field
                }
            ).ToList();
            // Serialized with Json.NET and sent as raw content with an explicit JSON media type.
            return Content(JsonConvert.SerializeObject(labels), "application/json");
        }

        public ActionResult EditLabel(int id)
        {
            // Find returns null for an unknown id, and the view then receives a null model.
            var label = Db.CustomFieldLabels.Find(id);
            bool canEdit = false;
            string userId = this.HttpContext.User.Identity.GetUserId();
            if (this.SecurityService.GetSecurityLevel(userId, "APPSETTINGS", "EDIT") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            return View(label);
        }

        /// <summary>
        /// Unlike the other label actions, deleting demands the Edit level for APPSETTINGS/EDIT and
        /// an anti-forgery token.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RolePermission("APPSETTINGS", "EDIT", SecurityLevel.Edit)]
        public ActionResult DeleteLabel(int id)
        {
            var label = Db.CustomFieldLabels.Find(id);
            Db.CustomFieldLabels.Remove(label);
            Db.SaveChanges();
            return RedirectToAction("CustomLabels");
        }

        [HttpPost]
        public ActionResult EditLabel(CustomFieldLabel label)
        {
            if (ModelState.IsValid)
            {
                // The posted label is attached and written whole as Modified, keyed by its Id.
                Db.Entry(label).State = EntityState.Modified;
                Db.SaveChanges();
                // The saved label's id is passed back as the success value for the view to report.
                return RedirectToAction("EditLabel", new { success = label.Id });
            }
            else
            {
                // Rebuilds the edit permission flag because ViewBag is not kept across the post.
                bool canEdit = false;
                string userId = this.HttpContext.User.Identity.GetUserId();
                if (this.SecurityService.GetSecurityLevel(userId, "APPSETTINGS", "EDIT") == SecurityLevel.Edit)
                {
                    canEdit = true;
                }
                ViewBag.CanEdit = canEdit;
                return View(label);
            }
        }

        public ActionResult CreateOrderLabel()
        {
            // Holds the saved order-header labels followed by placeholders for any unused slot.
            List<CustomFieldLabel> labels = new List<CustomFieldLabel>(); //List of items currently saved as a label
            List<CustomFieldLabel> originalLabels = Db.CustomFieldLabels.Where(l => l.FieldType == CustomFieldType.OrderHeader).ToList();
            labels.AddRange(originalLabels);

            //Ensure that there are 5 field labels saved for OrderHeader - this allows us to show the empty form to fill out 
            //The value associated with the field will be null if the label has not been created yet 
            List<CustomFieldLabel> existingLabels = originalLabels.Where(l => l.FieldType == CustomFieldType.OrderHeader).ToList();
            if (existingLabels.Count < 5)
            {
                List<int> usedFieldNumbers = existingLabels.Select(l => l.Field).ToList();
                for (int i = 1; i <= 5; i++)
                {
                    if (!usedFieldNumbers.Contains(i))
                    {
                        labels.Add(new CustomFieldLabel() { Field = i, FieldType = CustomFieldType.OrderHeader });
                    }
                }
            }

            ViewBag.Labels = labels;
            return View();
        }

        [HttpPost]
        public ActionResult CreateOrderLabel(FormCollection collection)
        {
            List<CustomFieldLabel> labels = Db.CustomFieldLabels.Where(l => l.FieldType == CustomFieldType.OrderHeader).ToList();
            // Form keys must have a '+' followed by a field number; a key "x+3" with value "PO
            // Number" sets the display name of Field 3.
            var fieldNames = collection.AllKeys.ToDictionary(k => k, v => collection[v]);

            foreach (var kvp in fieldNames)
            {
                // Empty inputs are skipped, so clearing a box leaves an existing label's name
                // unchanged instead of blanking or deleting it.
                if (!String.IsNullOrEmpty(kvp.Value))
                {
                    var fieldName = kvp.Value;
                    string[] columnParts = kvp.Key.Split('+');
                    // Int32.Parse throws if the part after the '+' is not a number, and indexing
                    // throws if the key has no '+'.
                    var fieldInt = Int32.Parse(columnParts[1]);
                    // An existing label with that number is updated in place; otherwise a new
                    // order-header label is added, and one SaveChanges commits both kinds of
                    // change.
                    var label = labels.FirstOrDefault(f => f.Field == fieldInt);
                    if (label != null)
                    {
                        label.DisplayName = fieldName;
                    }
                    else
                    {
                        CustomFieldLabel newLabel = new CustomFieldLabel();
                        newLabel.DisplayName = fieldName;
                        newLabel.Field = fieldInt;
                        newLabel.FieldType = CustomFieldType.OrderHeader;
                        Db.CustomFieldLabels.Add(newLabel);
                    }
                }
            }
            Db.SaveChanges();
            return RedirectToAction("CustomLabels");
        }


        public ActionResult CreateItemLabel()
        {
            // Holds the saved item-master labels followed by placeholders for any unused slot.
            List<CustomFieldLabel> labels = new List<CustomFieldLabel>(); //List of items currently saved as a label
            List<CustomFieldLabel> originalLabels = Db.CustomFieldLabels.Where(l => l.FieldType == CustomFieldType.ItemMaster).ToList();
            labels.AddRange(originalLabels);

            //Ensure that there are 5 field labels saved for ItemMaster - this allows us to show the empty form to fill out 
            //The value associated with the field will be null if the label has not been created yet 
            List<CustomFieldLabel> existingLabels = originalLabels.Where(l => l.FieldType == CustomFieldType.ItemMaster).ToList();
            if (existingLabels.Count < 5)
            {
                List<int> usedFieldNumbers = existingLabels.Select(l => l.Field).ToList();
                // Placeholders are generated for slots 1 to 4 only, so with nothing saved the form
                // shows four empty item labels.
                for (int i = 1; i <= 4; i++)
                {
                    if (!usedFieldNumbers.Contains(i))
                    {
                        labels.Add(new CustomFieldLabel() { Field = i, FieldType = CustomFieldType.ItemMaster });
                    }
                }
            }

            ViewBag.Labels = labels;
            return View();
        }

        [HttpPost]
        public ActionResult CreateItemLabel(FormCollection collection)
        {
            List<CustomFieldLabel> labels = Db.CustomFieldLabels.Where(l => l.FieldType == CustomFieldType.ItemMaster).ToList();
            // Same key format and update-or-add rule as the order-header post, but new labels are
            // typed ItemMaster.
            var fieldNames = collection.AllKeys.ToDictionary(k => k, v => collection[v]);

            foreach (var kvp in fieldNames)
            {
                // Empty inputs are skipped, so existing item labels keep their names when a box is
                // left blank.
                if (!String.IsNullOrEmpty(kvp.Value))
                {
                    var fieldName = kvp.Value;
                    string[] columnParts = kvp.Key.Split('+');
                    var fieldInt = Int32.Parse(columnParts[1]);
                    var label = labels.FirstOrDefault(f => f.Field == fieldInt);
                    if (label != null)
                    {
                        label.DisplayName = fieldName;
                    }
                    else
                    {
                        CustomFieldLabel newLabel = new CustomFieldLabel();
                        newLabel.DisplayName = fieldName;
                        newLabel.Field = fieldInt;
                        newLabel.FieldType = CustomFieldType.ItemMaster;
                        Db.CustomFieldLabels.Add(newLabel);
                    }
                }
            }
            Db.SaveChanges();
            return RedirectToAction("CustomLabels");
        }
       

        //Getting list of saved colors in DB. If DB empty, populate it with default colors. Then display.
        public ActionResult ColorConfiguration()
        {
            List<ColorConfig> presentationColorsFromDb = Db.ColorConfigs.ToList();
            // Seeding happens only when the table is completely empty, adding one row per enum
            // value with a white background and black text.
            if (presentationColorsFromDb.Count == 0) {
                foreach(PresentationColor pcolor in Enum.GetValues(typeof(PresentationColor)))
                {
                    ColorConfig cg = new ColorConfig();
                    var code = "#ffffff";
                    var textcode = "#000000";
                    cg.Color = pcolor;
                    cg.ColorCode = code;
                    cg.TextColorCode = textcode;
                    Db.ColorConfigs.Add(cg);
                }
                Db.SaveChanges();
                // Re-reading after the save gives the view the stored rows, including their
                // database-generated values.
                presentationColorsFromDb = Db.ColorConfigs.ToList();
            }
            ViewBag.Colors = presentationColorsFromDb;
            return View();
        }
               
        //Get the list of colors and text colors from the form in the color configurations page
        //Save to the db or create if does not exist
        public ActionResult SaveColorConfiguration(FormCollection collection)
        {
            //Get list of current colors in DB
            List<ColorConfig> presentationColorsFromDb = Db.ColorConfigs.ToList();

            //Loop through all presentation colors defined in enum and find corresponding value in db (or create new)
            foreach (PresentationColor pcolor in Enum.GetValues(typeof(PresentationColor))) {
                //Finding correspondng color value in DB or create new entry
                ColorConfig cgInDb = presentationColorsFromDb.FirstOrDefault(cg => cg.Color == pcolor);
                // Each enum value reads two form entries named after it, "<Name>-bgcolor" and
                // "<Name>-txt"; a missing entry yields null, which is stored as is.
                if (cgInDb != null)
                {
                    string name = pcolor.ToString();
                    var code = collection[name + "-bgcolor"];
                    var textcode = collection[name + "-txt"];
                    cgInDb.ColorCode = code;
                    cgInDb.TextColorCode = textcode;
                }
                else
                {
                    // Enum values with no row yet are created here, so colors added to the enum
                    // gain rows on the next save.
                    ColorConfig cg = new ColorConfig();
                    string name = pcolor.ToString();
                    var code = collection[name + "-bgcolor"];
                    var textcode = collection[name + "-txt"];
                    cg.Color = pcolor;
                    cg.ColorCode = code;
                    cg.TextColorCode = textcode;
                    Db.ColorConfigs.Add(cg);
                }
            }
            // Updates and inserts for all colors are committed together.
            Db.SaveChanges();
            return RedirectToAction("ColorConfiguration");
        }

        /// <summary>
        /// Releases the tenant context opened in the constructor before the base controller cleans
        /// up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Db.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// JSON shape for the label grid, with the field type and column name already turned into
        /// strings.
        /// </summary>
        public class CustomLabelDisplay
        {
            public int Id { get; set; }
            public string FieldType { get; set; }
            public string Field { get; set; }
            public string DisplayName { get; set; }
        }
    }
}
