/*
 * Serves the screens and JSON endpoints that manage item aliases for the site chosen by the
 * request's host name. An alias value is tied to item masters in two ways: through the alias's
 * ItemMasters links, and through ItemMetadata rows on each item master that carry the alias id and
 * a description. The create, edit and delete actions change the metadata rows and the links
 * together. The two CleanAliases routines then bring the links back in line with the metadata,
 * remove aliases left without links and merge aliases that share a value. Each action first asks
 * SecurityService for an ITEMMASTER right (CREATE, EDIT or DELETE) and goes ahead only on
 * SecurityLevel.Edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using AutoMapper;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Services;

namespace TabletDirector.Controllers
{
	/// <summary>
	/// MVC controller whose actions all work through the site-specific db context that the
	/// constructor builds.
	/// </summary>
	public class ItemAliasController : Controller
	{
		private ILoggerService Logger { get; set; }
        /// <summary>
        /// Context for the current site, created in the constructor from that site's connection
        /// string. Every action and both cleanup routines use it, and Dispose releases it.
        /// </summary>
        private DataContext db { get; set; }
        private ISecurity SecurityService { get; set; }

        public ItemAliasController(ILoggerService logger, DataContext _db, ISecurity security)
		{
			Logger = logger;
            // The host name of the current request is the key used to pick the site row from the
            // master database.
            var hostName = System.Web.HttpContext.Current.Request.Url.Host;
            MasterDataContext masterDb = new MasterDataContext();
            Site currentSite;
            // With more than one site the host name must match a site. Otherwise the first site
            // row is used whatever the host is.
            if (masterDb.Sites.Count() > 1)
            {
                currentSite = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (currentSite == null)
                {
                    // For an unknown host the response gets status 500 and a description, its
                    // content is suppressed, and the request is completed. The constructor then
                    // returns before db and SecurityService are assigned.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                currentSite = masterDb.Sites.FirstOrDefault();
            }

            // A standalone site takes the "DataContext" connection string from configuration in
            // place of its stored one. The change is made only on the loaded entity, and masterDb
            // is never saved here.
            if (currentSite.IsStandalone)
            {
                currentSite.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
			db = new DataContext(currentSite.ConnectionString);
			SecurityService = security;
		}

        //
        // GET: /ItemAlias/
        public ViewResult Index()
        {
            // The page size comes from the AppSettings object stored in HttpContext.Items under
            // "settings".
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();

            bool canEdit = false;
            string gUser = User.Identity.GetUserId();
            // Index shows editing controls only when the user's CREATE right on ITEMMASTER
            // resolves to SecurityLevel.Edit.
            if (SecurityService.GetSecurityLevel(gUser, "ITEMMASTER", "CREATE") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            return View();
        }

        /// <summary>
        /// Returns JSON {itemAlias, count} with one row for each alias, linked item master and
        /// metadata row of that master that points back at the alias, plus a placeholder row for
        /// each alias with no item masters. For example, alias 5 linked to masters 1 and 2, where
        /// master 1 has metadata for aliases 5 and 7 and master 2 has metadata for alias 5, gives
        /// two rows.
        /// </summary>
        public ActionResult ItemAliasList(string value = null, string description = null, bool top100 = true)
        {

            List<ItemAliasInfo> itemAliases = new List<ItemAliasInfo>();
            IQueryable<ItemAlias> qryData;


            qryData = db.ItemAliases;

            // The value filter runs in the query as a case-insensitive substring match, by
            // upper-casing both sides.
            if (!string.IsNullOrEmpty(value))
                qryData = qryData.Where(a => a.Value.ToUpper().Contains(value.ToUpper()));

            if (top100)
            {
                // The limit applies to aliases before they are expanded, so the result can have
                // more than 100 rows. No ordering is applied, so which aliases are returned
                // depends on the database.
                qryData = qryData.Take(100);
            }

            foreach (var alias in qryData.ToList())
            {
                var matches = alias.ItemMasters;
                if (matches.Any())
                {
                    foreach (var match in matches)
                    {
                        var meta = match.ItemMetadataList.ToList();
                        // Unlike the value filter, the description filter runs in memory and is
                        // case-sensitive. An alias whose metadata is all filtered out adds no
                        // rows.
                        if (!string.IsNullOrEmpty(description))
                        {
                            meta = meta.Where(m => m.Description.Contains(description)).ToList();
                        }
                        
                        foreach (var metaInfo in meta)
                        {
                            // A master linked to this alias can also hold metadata for other
                            // aliases, so only rows tied to this alias id are emitted.
                            if (metaInfo.ItemAliasId == alias.Id)
                            {
                                itemAliases.Add(new ItemAliasInfo
                                {
                                    AliasValue = alias.Value,
                                    ItemNumber = match.ItemNumber,
                                    Description = metaInfo.Description,
                                    AliasId = alias.Id,
                                    Value = metaInfo.Id,
                                    ItemMasterId = match.Id,
                                    Selected = false,
                                });
                            }
                                
                        }
                    }
                }
                else
                {
                    // The placeholder uses zero ids and empty strings so that aliases with no
                    // links still appear in the list.
                    itemAliases.Add(new ItemAliasInfo
                    {
                        AliasValue = alias.Value,
                        AliasId = alias.Id,
                        Description = "",
                        ItemMasterId = 0,
                        ItemNumber = "",
                        Value = 0,
                        Selected = false
                    });
                }
            }
            var resultSet = new
            {
                itemAlias = itemAliases.ToList(),
                count = itemAliases.Count,
            };


            return Content(JsonConvert.SerializeObject(resultSet), "application/json");

        }

        //
        // GET: /ItemAlias/Create

        public ActionResult Create(int? id = null)
        {
            // Needs the CREATE right. Without it the user is redirected to the error page with a
            // message.
            bool canEdit = false;
            string gUser = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(gUser, "ITEMMASTER", "CREATE") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            if (!canEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }

            // New alias forms default the description to "UPC".
            var itemMetadataEdit = new ItemMetadataEdit()
            {
                Description = "UPC",
            };

            // When an id is given and names an existing item master, the form is prefilled with
            // that item. An unknown id is reset to null, so the view gets no source item.
            if (id.HasValue)
            {
                var temp = db.ItemMasters.Find(id);
                if (temp != null)
                {
                    itemMetadataEdit.ItemMaster = temp;
                    itemMetadataEdit.ItemMasterId = temp.Id;
                    itemMetadataEdit.ItemMasterSuggest = temp.Id.ToString();
                    itemMetadataEdit.ItemNumber = temp.ItemNumber;
                }
                else id = null;
            }

            ViewBag.SourceItemId = id;

            return View(itemMetadataEdit);
        }



        //
        // POST: /ItemAlias/Create

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(ItemAliasController.ItemMetadataEdit itemMetadataEdit)
        {
            // The suggestion is upper-cased so that the lookups below compare against uppercase
            // text, and any alias created from it is stored in uppercase.
            itemMetadataEdit.ItemAliasSuggest = itemMetadataEdit.ItemAliasSuggest?.ToUpper();

            bool canEdit = false;
            string gUser = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(gUser, "ITEMMASTER", "CREATE") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            if (!canEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }

            int? itemMasterId;
            // Only the presence of ItemMasterId is validated here. The item itself is looked up
            // after validation.
            if (!itemMetadataEdit.ItemMasterId.HasValue)
            {
                ModelState.AddModelError("ItemMasterID", "A Valid Item is Required");
            }

            if (ModelState.IsValid)
            {
                var metaData = new ItemMetadata
                {
                    Description = itemMetadataEdit.Description
                };
                itemMasterId = itemMetadataEdit.ItemMasterId;

                // The new metadata row is added to the context and to the item master's list, but
                // nothing is written until a SaveChanges call below.
                db.ItemMetadata.Add(metaData);

                var itemMaster = db.ItemMasters.FirstOrDefault(i => i.Id == itemMasterId);
                itemMaster.ItemMetadataList.Add(metaData);

                ItemAlias itemAlias = null;

                // An alias id picked from the suggestions takes precedence. The typed text is used
                // only when no id was given or the id is not found.
                if (itemMetadataEdit.ItemAliasId.HasValue)
                {
                    itemAlias = db.ItemAliases.Find(itemMetadataEdit.ItemAliasId);
                }

                if (itemAlias == null && !String.IsNullOrWhiteSpace(itemMetadataEdit.ItemAliasSuggest))
                {
                    // The stored value is upper-cased in the query, so an existing alias matches
                    // the suggestion whatever its case.
                    itemAlias = db.ItemAliases.FirstOrDefault(a => a.Value.ToUpper() == itemMetadataEdit.ItemAliasSuggest);
                    if (itemAlias == null)
                    {
                        //check for itemnumber master with this As A Value
                        var itemExist = db.ItemMasters.FirstOrDefault(i => i.ItemNumber == itemMetadataEdit.ItemAliasSuggest);
                        // A new alias value may not equal an existing item number. In that case
                        // the form is redisplayed and nothing has been saved yet.
                        if (itemExist != null)
                        {
                            ModelState.AddModelError("ItemAliasId", "Alias Value is used by an Item.");
                            return View(itemMetadataEdit);
                        }
                        itemAlias = new ItemAlias()
                        {
                            Value = itemMetadataEdit.ItemAliasSuggest,
                        };
                        db.ItemAliases.Add(itemAlias);
                        db.SaveChanges();
                    }
                }

                if (itemAlias != null)
                {
                    // An item master can be linked to a given alias only once, so a second link to
                    // the same alias is refused.
                    if (itemAlias.ItemMasters.Contains(itemMaster))
                    {
                        ModelState.AddModelError("ItemMasterId", "This Item already has an Alias with this value.");
                        return View(itemMetadataEdit);
                    }

                    itemAlias.ItemMasters.Add(itemMaster);
                    // The alias link and the metadata's ItemAliasId are set together. When no
                    // alias was resolved, the metadata is saved without one.
                    metaData.ItemAliasId = itemAlias.Id;
                }

                db.SaveChanges();


                // After a save the user returns to the edit page of the item master that owns the
                // new row.
                return RedirectToAction("Edit", "ItemMaster", new { id = itemMasterId });
            }

            return View(itemMetadataEdit);
        }

        /// <summary>
        /// Autocomplete source that matches alias values case-insensitively by substring. Take(10)
        /// runs before OrderBy, so only the ten rows already picked are sorted. Each result is
        /// returned as {label, id}.
        /// </summary>
        public ActionResult Suggest(string term)
        {
                var jsonData = db.ItemAliases
                        .Where(a => a.Value.ToLower().Contains(term.ToLower()))
                        .Take(10)
                        .OrderBy(a => a.Value)
                        .Select(a =>
                                 new
                                 {
                                     label = a.Value,
                                     id = a.Id,

                                 }
                         );

            return Json(jsonData, JsonRequestBehavior.AllowGet);
        }

        //
        // GET: /ItemAlias/Edit/5
 
        public ActionResult Edit(int id, int? sourceItemId = null)
        {
            bool canEdit = false;
            string gUser = User.Identity.GetUserId();
            // Needs the EDIT right on ITEMMASTER.
            if (SecurityService.GetSecurityLevel(gUser, "ITEMMASTER", "EDIT") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            if (!canEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }

            // Loads the metadata row and its alias. The owning item master is found by searching
            // for the master whose metadata list contains this id.
            var itemMetaData = db.ItemMetadata.Find(id);
            var itemAlias = db.ItemAliases.Find(itemMetaData.ItemAliasId);
            var itemMaster = db.ItemMasters.Include(i => i.ItemMetadataList).FirstOrDefault(
                i => i.ItemMetadataList.Select(m => m.Id).ToList().Contains(id));

            // The null-conditional reads leave the alias fields empty when the metadata has no
            // alias.
            var itemMetadataEdit = new ItemMetadataEdit()
            {
                Alias = itemAlias,
                Description = itemMetaData.Description,
                ItemAliasId = itemAlias?.Id,
                ItemAliasSuggest = itemAlias?.Value,
                ItemMasterId = itemMaster.Id,
                ItemMaster = itemMaster,
                ItemMetadataId = itemMetaData.Id,            };

            ViewBag.SourceItemId = sourceItemId;

            return View(itemMetadataEdit);
        }
        
        //
        // POST: /ItemAlias/Edit/5

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(ItemMetadataEdit itemMetadataEdit)
        {
            // Upper-cased for the same reason as in Create.
            itemMetadataEdit.ItemAliasSuggest = itemMetadataEdit.ItemAliasSuggest?.ToUpper();

            bool canEdit = false;
            string gUser = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(gUser, "ITEMMASTER", "EDIT") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            if (!canEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }

            if (ModelState.IsValid)
            {
                var itemMetaData = db.ItemMetadata.Find(itemMetadataEdit.ItemMetadataId);
                if (itemMetaData == null)
                {
                    return new RedirectResult("~/Home/Error?alertError=Error editing Item Alias");
                }
                // The original alias id is kept so that a change of alias can be detected and the
                // old link cleaned up.
                var currentAliasId = itemMetaData.ItemAliasId;

                itemMetaData.Description = itemMetadataEdit.Description;

                // The description is always updated. Aliases are relinked only when the submitted
                // alias id differs from the stored one.
                if (currentAliasId != itemMetadataEdit.ItemAliasId)
                {
                    var itemMaster = db.ItemMasters.Find(itemMetadataEdit.ItemMasterId);

                    ItemAlias itemAlias = null;

                    if (itemMetadataEdit.ItemAliasId.HasValue)
                    {
                        itemAlias = db.ItemAliases.Find(itemMetadataEdit.ItemAliasId);
                    }

                    //user has possibly changed alias through suggest
                    if (itemAlias == null && !String.IsNullOrWhiteSpace(itemMetadataEdit.ItemAliasSuggest))
                    {
                        // Unlike Create, the stored value is compared without upper-casing, so
                        // case matching here depends on the database collation.
                        itemAlias = db.ItemAliases.FirstOrDefault(a => a.Value == itemMetadataEdit.ItemAliasSuggest);
                        if (itemAlias == null)
                        {
                            //check for itemnumber master with this As A Value
                            var itemExist = db.ItemMasters.FirstOrDefault(i => i.ItemNumber == itemMetadataEdit.ItemMasterSuggest);
                            if (itemExist != null)
                            {
                                ModelState.AddModelError("ItemAliasId", "Alias Value is used by an Item.");
                                return View(itemMetadataEdit);
                            }
                            itemAlias = new ItemAlias()
                            {
                                Value = itemMetadataEdit.ItemAliasSuggest,
                            };
                            db.ItemAliases.Add(itemAlias);
                            db.SaveChanges();
                        }
                    }

                    if (itemAlias != null)
                    {
                        // The same rule as Create: a master may link to a given alias only once.
                        if (itemAlias.ItemMasters.Contains(itemMaster))
                        {
                            ModelState.AddModelError("ItemAliasId", "This Item already has an Alias with this value.");
                            return View(itemMetadataEdit);
                        }
                        itemAlias.ItemMasters.Add(itemMaster);
                        itemMetaData.ItemAliasId = itemAlias.Id;
                    }
                    else
                    {
                        // When no alias could be resolved from the id or the text, the metadata is
                        // detached from any alias.
                        itemMetaData.ItemAliasId = null;
                    }

                    //remove alias from orig master
                    if (currentAliasId.HasValue)
                        CleanAliases(itemMaster.Id);
                }

                // Marking the entry Modified makes sure the description change is written even if
                // change tracking did not detect it.
                db.Entry(itemMetaData).State = EntityState.Modified;

                db.SaveChanges();

                //clean up orphanded aliases
                CleanAliases();

                return RedirectToAction("Edit", "ItemMaster", new { id = itemMetadataEdit.ItemMasterId });
            }

            return View(itemMetadataEdit);
        }

        //
        // GET: /ItemAlias/Delete/5
 
        public ActionResult Delete(int id)
        {
            bool canEdit = false;
            string gUser = User.Identity.GetUserId();
            // Needs the DELETE right. The GET action only builds the same model as Edit for a
            // confirmation view.
            if (SecurityService.GetSecurityLevel(gUser, "ITEMMASTER", "DELETE") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            if (!canEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }

            var itemMetaData = db.ItemMetadata.Find(id);
            var itemAlias = db.ItemAliases.Find(itemMetaData.ItemAliasId);
            var itemMaster = db.ItemMasters.Include(i => i.ItemMetadataList).FirstOrDefault(
                i => i.ItemMetadataList.Select(m => m.Id).ToList().Contains(id));

            var itemMetadataEdit = new ItemMetadataEdit()
            {
                Alias = itemAlias,
                Description = itemMetaData.Description,
                ItemAliasId = itemAlias?.Id,
                ItemAliasSuggest = itemAlias?.Value,
                ItemMasterId = itemMaster.Id,
                ItemMaster = itemMaster,
                ItemMetadataId = itemMetaData.Id,
            };
            return View(itemMetadataEdit);
        }

        //
        // POST: /ItemAlias/Delete/5

        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]

        public ActionResult DeleteConfirmed(int id)
        {
            bool canEdit = false;
            string gUser = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(gUser, "ITEMMASTER", "DELETE") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            if (!canEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }

            // The owning master is looked up before the metadata is removed, because afterwards
            // the search through ItemMetadataList would no longer find it.
            var itemMetaData = db.ItemMetadata.Find(id);
            var itemMaster = db.ItemMasters.FirstOrDefault(
                i => i.ItemMetadataList.Select(m => m.Id).ToList().Contains(id));

            db.ItemMetadata.Remove(itemMetaData);
            db.SaveChanges();

            // After the row is gone, this master's links to aliases it no longer references are
            // removed. The redirect uses the same master id.
            CleanAliases(itemMaster.Id);

            return RedirectToAction("Edit", "ItemMaster", new { id = itemMaster.Id });
        }

        /// <summary>
        /// Bulk action that takes a JSON body of metadata ids and an action name, and answers with
        /// {errorMessage, hasError}.
        /// </summary>
        [HttpPost]
        public ActionResult SaveSelectedNew(SaveActionData data)
        {
            int[] idSet = null;
            string actionMethod = null;
            idSet = data.itemMetadataId;
            actionMethod = data.actionMethod;

            // The DELETE right is checked only for "delete". Any other action name passes this
            // check, and SaveMetadata performs no change for it.
            if (actionMethod == "delete" && SecurityService.GetSecurityLevel(User.Identity.GetUserId(), "ITEMMASTER", "DELETE") != SecurityLevel.Edit)
                return Content(JsonConvert.SerializeObject(new { errorMessage = "You do not have permission to delete item", hasError = true }), "application/json");

            // A null or empty id list is reported as an error before any work is done.
            if (idSet == null || idSet.Count() == 0)
                return Content(JsonConvert.SerializeObject(new { errorMessage = "No Aliases selected", hasError = true }), "application/json");

            List<ErrorCheck> errors = new List<ErrorCheck>();
            // Each id is handled on its own, with its own saves, so ids processed before a failure
            // stay changed. For ids [3, 8], SaveMetadata runs twice.
            foreach (var id in idSet)
            {
                var err = SaveMetadata(actionMethod, id);
                if (err.HasError)
                    errors.Add(err);
            }

            if (errors.Count > 0)
            {
                IEnumerable<string> errorEnum = errors.Select(e => { return e.ErrorMessage; });//prefered over typecast because AsEnumerable will not convert
                // All collected messages are joined with CRLF into a single errorMessage.
                string errMessage = String.Join("\r\n", errorEnum.ToArray());
                return Content(JsonConvert.SerializeObject(new { errorMessage = errMessage, hasError = true }), "application/json");
            }

            return Content(JsonConvert.SerializeObject(new { errorMessage = "", hasError = false }), "application/json");
        }

        /// <summary>
        /// For "delete" this does the same steps as DeleteConfirmed for one metadata id: find the
        /// owner first, remove and save the row, then clean that owner's alias links.
        /// </summary>
        private ErrorCheck SaveMetadata(string actionMethod, int itemMetadataId)
        {
            if (actionMethod == "delete")
            {
                var itemMetaData = db.ItemMetadata.Find(itemMetadataId);
                var itemMaster = db.ItemMasters.FirstOrDefault(
                    i => i.ItemMetadataList.Select(m => m.Id).ToList().Contains(itemMetadataId));

                db.ItemMetadata.Remove(itemMetaData);
                db.SaveChanges();

                CleanAliases(itemMaster.Id);
            }

            return ErrorCheck.Success();
        }

         private void CleanAliases(int itemMasterId)
         {
             //clean unlinked itemaliases for this itemmasterId
             var itemMaster = db.ItemMasters.Find(itemMasterId);
             // The alias ids still referenced by this master's metadata, including nulls for rows
             // without an alias.
             var aliasIds = itemMaster.ItemMetadataList.Select(m => m.ItemAliasId).ToList();
             // Links to aliases outside that set are dropped. For example, metadata alias ids [5,
             // null] with linked aliases {5, 7} removes the link to 7. The list is copied with
             // ToList so the collection can be changed inside the loop.
             foreach (var alias in itemMaster.ItemAliases.Where(a => !aliasIds.Contains(a.Id)).ToList())
             {
                 itemMaster.ItemAliases.Remove(alias);
             }
             db.SaveChanges();
        }

        /// <summary>
        /// Search endpoint that returns a bare JSON array. Item masters and their metadata are
        /// loaded eagerly with Include, no row limit is applied, and aliases without masters
        /// produce no rows.
        /// </summary>
        public ActionResult AliasList(string value = null, string itemNumber = null, string desc = null)
        {

            List<ItemAliasInfo> itemAliases = new List<ItemAliasInfo>();

            var qryData = db.ItemAliases.Include(a => a.ItemMasters.Select(i => i.ItemMetadataList));

            if (value != null && value.Length > 0)
            {
                // The value filter runs in the query and is case-insensitive.
                qryData = qryData.Where(a => a.Value.ToUpper().Contains(value.ToUpper()));
            }

            foreach (var alias in qryData)
            {
                var matches = alias.ItemMasters;
                // The item number filter runs in memory for any non-null value. An empty string
                // matches every item.
                if (itemNumber != null)
                {
                    matches = matches.Where(i => i.ItemNumber.ToUpper().Contains(itemNumber.ToUpper())).ToList();
                }
                foreach (var match in matches)
                {
                    var meta = match.ItemMetadataList;
                    if (desc != null && desc.Length > 0)
                    {
                        // The description filter runs in memory and ignores case.
                        meta = meta.Where(m => m.Description.ToUpper().Contains(desc.ToUpper())).ToList();
                    }
                    foreach (var metaInfo in meta)
                    {
                        // As in ItemAliasList, only metadata pointing at this alias becomes a row.
                        // This list also fills ItemDescription from the item master.
                        if (metaInfo.ItemAliasId == alias.Id)
                        {
                            itemAliases.Add(new ItemAliasInfo
                            {
                                AliasValue = alias.Value,
                                ItemNumber = match.ItemNumber,
                                ItemDescription = match.ItemDescription,
                                Description = metaInfo.Description,
                                AliasId = alias.Id,
                                Value = metaInfo.Id,
                                ItemMasterId = match.Id
                            });
                        }
                    }
                }
            }
            return Content(JsonConvert.SerializeObject(itemAliases), "application/json");
        }

        /// <summary>
        /// Row shape used by both list endpoints. Value holds the ItemMetadata id, not the alias
        /// text, and AliasValue holds the alias text.
        /// </summary>
        public class ItemAliasInfo
        {
            public int AliasId { get; set; }
            public string AliasValue { get; set; }
            public string ItemNumber { get; set; }
            public string ItemDescription { get; set; }
            public string Description { get; set; }
            public int ItemMasterId { get; set; }
            public int Value { get; set; }
            public bool Selected { get; set; }
        }

        /// <summary>
        /// Form model shared by the create, edit and delete views. ItemAliasSuggest is the typed
        /// alias text, shown with the label "Value", and ItemAliasId is set when a suggestion was
        /// picked.
        /// </summary>
        public class ItemMetadataEdit
        {
            public ItemMaster ItemMaster { get; set; }
            public int? ItemMasterId { get; set; }
            public string ItemMasterSuggest { get; set; }

            [Display(Name = "Value")]
            public string ItemAliasSuggest { get; set; }
            public ItemAlias Alias { get; set; }
            public string Description { get; set; }
            public int? ItemAliasId { get; set; }
            public int? ItemMetadataId { get; set; }
            public string ItemNumber { get; set; }
        }

        /// <summary>
        /// Request body for SaveSelectedNew. Of the action names, only "delete" makes any change.
        /// </summary>
        public class SaveActionData
        {
            public int[] itemMetadataId { get; set; }
            public string actionMethod { get; set; }
        }

        /// <summary>
        /// Repairs the whole alias table in two passes. The first pass handles aliases without item
        /// masters and saves. The second merges aliases that share a value and saves once at the
        /// end.
        /// </summary>
        private void CleanAliases()
        {
            //get aliases with no item masters
            foreach (var emptyAlia in db.ItemAliases.Where(a => a.ItemMasters.Count == 0).ToList())
            {
                // Metadata can still point at an alias that has lost all its master links. Such
                // rows decide whether the alias is relinked or removed.
                var metaLinks = db.ItemMetadata.Where(m => m.ItemAliasId == emptyAlia.Id);
                if (metaLinks.Any())
                {
                    foreach (var meta in metaLinks)
                    {
                        //only one of these should match and be re-entered
                        var master = db.ItemMasters.FirstOrDefault(
                            i => i.ItemMetadataList.Select(m => m.Id).Any(k => k == meta.Id));
                        // Metadata that belongs to no master is deleted. Otherwise the alias is
                        // linked back to the owning master.
                        if (master == null)
                        {
                            db.ItemMetadata.Remove(meta);
                            db.SaveChanges();
                        }
                        else
                        {
                            master.ItemAliases.Add(emptyAlia);
                        }
                    }
                    // An alias with metadata links is kept in this pass even if every one of those
                    // rows was deleted above. A later run finds it with no links and removes it.
                    continue;
                }

                db.ItemAliases.Remove(emptyAlia);
            }
            db.SaveChanges();

            //get duplicate aliases  -  looks for value match
            var duplicateAliasGroups = db.ItemAliases
                .GroupBy(a => a.Value)
                    .Where(g => g.Count() > 1)
                        .SelectMany(r => r) // SelectMany doesn't preserve grouping
                            .ToList();
            // The first alias of each value group, in the order the query returns them, becomes
            // the primary. For aliases 4 and 9 both "ABC", alias 9's masters are added to alias 4,
            // its metadata is repointed to 4, and alias 9 is removed.
            if (duplicateAliasGroups.Any())
            {
                foreach (var dupAlia in duplicateAliasGroups.Select(a => { return a.Value; }).Distinct().ToList())
                {
                    var aliases = duplicateAliasGroups.Where(m => m.Value == dupAlia);
                    ItemAlias primary = null;
                    foreach (var dups in aliases)
                    {
                        if (primary == null)
                        {
                            primary = dups;
                            continue;
                        }
                        foreach (var master in dups.ItemMasters)
                        {
                            // Masters already linked to the primary are skipped, so no link is
                            // added twice.
                            if (!primary.ItemMasters.Contains(master))
                                primary.ItemMasters.Add(master);
                        }
                        foreach (var metaLink in db.ItemMetadata.Where(m => m.ItemAliasId == dups.Id))
                        {
                            metaLink.ItemAliasId = primary.Id;
                        }
                        db.ItemAliases.Remove(dups);
                    }
                }
                db.SaveChanges();

            }
        }

        /// <summary>
        /// Releases the site context created in the constructor before the base controller is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
