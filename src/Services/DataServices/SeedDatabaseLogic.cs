/*
 * Brings the database to a known baseline each time Seed runs, working through one shared
 * DataContext so later steps read what earlier ones saved. It forces a few values on the first
 * AppSettings row. It adds color configs, a default group and a first user only when their tables
 * are empty, then upserts a long list of Page rows keyed by Description while deleting a few
 * retired descriptions. After the pages are saved, the Admin role is created or topped up so it
 * holds Edit on every page, which is why the roles step must stay after the page step. When no
 * cart types exist, it creates two cart types and generates their grid of compartments with
 * row-by-row sequence numbers.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.LocalServices;


namespace TabletDirector.Services.DataServices
{
    /// <summary>
    /// Has no fields; every piece of data lives in the context passed to Seed, so nothing carries
    /// over between calls on the same instance.
    /// </summary>
    public class SeedDatabaseLogic
    {
        /// <summary>
        /// Each step either checks for existing rows or upserts by a key, so a second run against
        /// the same database adds no second default group, user, color set or page with the same
        /// Description. The settings overrides at the top are the exception and are reapplied on
        /// every run. Both arguments are used on the first lines without a null check.
        /// </summary>
        public void Seed(DataContext context, LoggerService logger)
        {
            logger.Info("Starting Seed Database");
            // **************************************
            // ***** Settings
            // **************************************
            logger.Info("Check Settings");
            // Only the first AppSettings row is touched. When the table is empty, settings stays
            // null, this block and the group-time defaults below are skipped, and no settings row
            // is created.
            AppSettings settings = context.AppSettings.FirstOrDefault();
            if (settings != null) {
                // These four values are written on every run, replacing whatever was stored.
                // ArchiveOrderOnDelete in particular goes back to false here on each run, even
                // after the Groups step below has set it to true on a first run.
                settings.ArchiveOrderOnDelete = false;
                settings.AmountOfDashboardPannels = 6;
                settings.OrderManagementDateRange = 3;
                settings.ReplenishmentAlgorithm = ReplenishmentAlgorithm.Location;
                // Saved at once, so the overrides are already stored before any later step can
                // throw.
                context.SaveChanges();
            }
            logger.Info("Settings Done");

            // Color configs are seeded before groups and users; no later step in this method reads
            // them.
            logger.Info("Color Config");
            // **************************************
            // ***** color configs
            // **************************************
            if (!context.ColorConfigs.Any()) {
                // One row per value defined in PresentationColor, each starting with a white
                // background (#ffffff) and black text (#000000). Because the block only runs on an
                // empty table, enum values added after the first run get no row from this step.
                foreach (PresentationColor pc in Enum.GetValues(typeof(PresentationColor))) {
                    ColorConfig cc = new ColorConfig();
                    var colorCode = "#ffffff";
                    var textColorCode = "#000000";
                    cc.Color = pc;
                    cc.ColorCode = colorCode;
                    cc.TextColorCode = textColorCode;
                    context.ColorConfigs.Add(cc);
                }
                // A single save writes all color rows together.
                context.SaveChanges();
            }

            // The Groups check also gates the settings defaults inside it, so those defaults are
            // applied once, on the run that creates the first group.
            logger.Info("Groups");
            // **************************************
            // ***** Groups
            // **************************************
            if (!context.Groups.Any()) {
                // settings is the same tracked instance loaded at the top, so changing it here
                // marks it modified again. The save after the group is added writes these changes
                // too.
                if(settings != null)
                {
                    settings.AllocationMethod = AllocationMethod.Inventory;
                    settings.ArchiveOrderOnDelete = true;
                    // Only an empty time zone is filled, taking the Id of the seeding machine's
                    // local zone. A stored value is left alone.
                    if (String.IsNullOrEmpty(settings.TimeZone))
                    {
                        settings.TimeZone = TimeZoneInfo.Local.Id;
                    }
                }
                // A single default group with every flag listed here set to true. Flags not listed
                // keep the defaults of the Group type.
                context.Groups.Add(new Group() {
                    Name = "Default Group",
                    AutoNextPick = true,
                    DoCartPicking = true,
                    AutoCompleteOnVerify = true,
                    AllowPickLocationOverride = true,
                    ShowNotes = true,
                    ForceShowNotes = true,
                    SwipeVsScan = true,
                    VerifyCartCompartment = true,
                    BatchPicksBeforePuts = true,
                    AllowBatchPickSkip = true,
                    AllowSlottingMove = true,
                    AllowSlottingPull = true,
                    AllowSlottingPut = true,
                    AllowVerifyAll = true,
                    PackingCloseAll = true,
                    EnableBatchBuild = true,
                    EnableBatchPick = true,
                    EnableCycleCount = true,
                    EnablePacking = true,
                    EnablePutaway = true,
                    EnableReceiving = true,
                    EnableSinglePick = true,
                    EnableSlotting = true,
                    EnableVerify = true,
                    EnterPickOrder = true,
                    EnableReplenishment = true,
                });
                // Writes the group and the settings changes above in one save. The Users step
                // depends on this, because it looks the group up in the database.
                context.SaveChanges();
            }

            // Users come after Groups because the first user needs a stored group to join.
            logger.Info("Users");
            // **************************************
            // ***** Users
            // **************************************
            if (!context.Users.Any()) {
                // Runs only when no user exists. Groups.First() would throw on an empty table, but
                // the step above makes sure one group exists. It has no ordering, so with several
                // groups the database decides which one is used. The navigation and the foreign
                // key are both filled from it, each call issuing its own query.
                context.Users.Add(new User {
                    UserName = "user1",
                    Passkey = "user1",
                    Group = context.Groups.First(),
                    GroupId = context.Groups.First().Id
                });
                // Saved on its own, so a failure in the page list below does not lose the first
                // user.
                context.SaveChanges();
            }

            // AddOrUpdate matches on Description. When a row with this Description exists, its
            // Controller and Action are overwritten with the values given; otherwise a new row is
            // added. Changing Controller or Action in an entry therefore updates the row in place.
            // Changing a Description inserts a new row and leaves the old one behind, which is why
            // retired descriptions are removed explicitly further down.
            logger.Info("BatchBuildSingleItem");
            // **************************************
            // ***** BatchBuildSingleItem
            // **************************************
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Batch Build Single Items",
                Controller = "Batch",
                Action = "BatchBuildSingleItem"
            });

            // Each AddOrUpdate runs its own lookup against the Pages table at the moment of the
            // call, so the list costs one query per entry even when nothing changes.
            logger.Info("BatchBuildPackOne");
            // **************************************
            // ***** BatchBuildPackOne
            // **************************************
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Batch Build Pack One",
                Controller = "Batch",
                Action = "BatchBuildPackOne"
            });

            // Inventory Summary Report and Reports - Cycle Count use the Reports controller, while
            // the Report - prefixed order reports further down use Order. The Description text,
            // not the controller, identifies the row.
            logger.Info("InventorySummary");
            // **************************************
            // ***** InventorySummary
            // **************************************
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Inventory Summary Report",
                Controller = "Reports",
                Action = "InventorySummary"
            });

            // AddOrUpdate needs at most one row per Description to pick its target, so duplicates
            // of this page are trimmed before it is upserted.
            logger.Info("PoDetailReceiptDelete");
            // **************************************
            // ***** PoDetailReceiptDelete
            // **************************************
            var pageToDelete = context.Pages.Where(p => p.Description == "Po Detail Receipt Delete").ToList();
            // Acts only when two or more rows share this Description, and then removes just the
            // first one found. With exactly two copies, one survives for the upsert below to
            // update. The removal is saved immediately because the upsert queries the database,
            // where an unsaved delete would still be visible.
            if (pageToDelete.Count > 1) {
                context.Pages.Remove(pageToDelete.First());
                context.SaveChanges();
            }

            // Upserted after the trim, so in the usual case of one extra copy this Description
            // ends up on a single row.
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Po Detail Receipt Delete",
                Controller = "PoDetail",
                Action = "DeleteReciept"
            });

            logger.Info("QueueItemDelete");
            // From here on, every entry follows the same pattern: a log line naming the step, then
            // an upsert by Description. None of these changes is written until the single
            // SaveChanges after the last page.
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Queue Item Delete",
                Controller = "Queue",
                Action = "Delete"
            });

            logger.Info("QueueItemEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Queue Item Edit",
                Controller = "Queue",
                Action = "Edit"
            });

            logger.Info("QueueItemCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Queue Item Create",
                Controller = "Queue",
                Action = "Create"
            });

            logger.Info("QueueManager");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Queue Manager",
                Controller = "Queue",
                Action = "Index"
            });

            // The four Area pages need distinct Descriptions. Two entries with the same
            // Description would both land on one row, with the later call overwriting the earlier
            // Controller and Action.
            logger.Info("AreaList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Area List",
                Controller = "Area",
                Action = "Index"
            });

            logger.Info("AreaEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Area Edit",
                Controller = "Area",
                Action = "Edit"
            });

            logger.Info("AreaDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Area Delete",
                Controller = "Area",
                Action = "Delete"
            });

            logger.Info("AreaCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Area Create",
                Controller = "Area",
                Action = "Create"
            });

            // The key is the Description, so renaming Dashboard Edit would leave the old row and
            // add a second row pointing at Home/Dashboard.
            logger.Info("DashboardEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Dashboard Edit",
                Controller = "Home",
                Action = "Dashboard"
            });

            logger.Info("ImportExportUtil");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Import/Export Utility",
                Controller = "ImportExport",
                Action = "Index"
            });

            // Along with Inventory Summary Report above, this is one of the two entries in the
            // list that point at the Reports controller.
            logger.Info("ReportCycleCount");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Reports - Cycle Count",
                Controller = "Reports",
                Action = "CycleCount"
            });

            logger.Info("ReportReplenishment");
            // Retires the old Restock report page by Description. The Remove is only pending here
            // and is written by the SaveChanges after the page list.
            var restock = context.Pages.FirstOrDefault(p => p.Description == "Report - Restock");
            if (restock!=null) {
                context.Pages.Remove(restock);
            }

            // The replacement has a new Description, so it becomes a new row with a new Id. Only
            // Admin is granted access to it later in this method; other roles get no RolePage for
            // it here.
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Report - Replenishment",
                Controller = "Reports",
                Action = "Replenishment"
            });

            // Batch Management maps to Batch/BatchManager. The Batch List entry further down
            // reuses this step's log label.
            logger.Info("BatchManager");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Batch Management",
                Controller = "Batch",
                Action = "BatchManager"
            });

            // Account Management maps to Account/Manage and is a separate row from Account Index
            // and Account Edit below, because each has its own Description.
            logger.Info("AccountManagement");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Account Management",
                Controller = "Account",
                Action = "Manage"
            });

            logger.Info("InventoryDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Inventory Delete",
                Controller = "Inventory",
                Action = "Delete"
            });

            logger.Info("InventoryCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Inventory Create",
                Controller = "Inventory",
                Action = "Create"
            });

            logger.Info("InventoryEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Inventory Edit",
                Controller = "Inventory",
                Action = "Edit"
            });

            // The delete pages from here down to Role Delete each have their own row. A RolePage
            // grants a SecurityLevel per page, so delete access is set apart from edit or list
            // access for the same kind of record.
            logger.Info("PrinterDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Printer Delete",
                Controller = "Printer",
                Action = "Delete"
            });

            logger.Info("VendorDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Vendor Delete",
                Controller = "Vendor",
                Action = "Delete"
            });

            logger.Info("CartDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Cart Delete",
                Controller = "Cart",
                Action = "Delete"
            });

            logger.Info("ZoneDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Zone Delete",
                Controller = "Zone",
                Action = "Delete"
            });

            logger.Info("BatchDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Batch Delete",
                Controller = "Batch",
                Action = "Delete"
            });

            // Purchase-order header pages use the PoHeader controller, while the Po Detail pages
            // use PoDetail.
            logger.Info("PODelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Purchase Order Delete",
                Controller = "PoHeader",
                Action = "Delete"
            });

            logger.Info("CartCompartmentDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Cart Compartment Delete",
                Controller = "CartCompartment",
                Action = "Delete"
            });

            logger.Info("CartCompartmentCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Cart Compartment Create",
                Controller = "CartCompartment",
                Action = "Create"
            });

            logger.Info("CartCompartmentEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Cart Compartment Edit",
                Controller = "CartCompartment",
                Action = "Edit"
            });

            logger.Info("ItemDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Item Delete",
                Controller = "ItemMaster",
                Action = "Delete"
            });

            logger.Info("DeviceDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Device Delete",
                Controller = "Device",
                Action = "Delete"
            });

            logger.Info("UserDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "User Delete",
                Controller = "User",
                Action = "Delete"
            });

            logger.Info("GroupDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Group Delete",
                Controller = "Group",
                Action = "Delete"
            });

            logger.Info("OrderDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Order Delete",
                Controller = "Order",
                Action = "Delete"
            });

            // The order detail actions (DeleteDetail, DeleteDetailPicks, DeleteDetailTag,
            // EditDetail, CreateDetail) all sit on the Order controller and differ only by Action.
            logger.Info("OrderDetailDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Order Detail Delete",
                Controller = "Order",
                Action = "DeleteDetail"
            });

            logger.Info("OrderDetailPickDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Order Detail Picks Delete",
                Controller = "Order",
                Action = "DeleteDetailPicks"
            });

            logger.Info("OrderDetailTagDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Order Detail Tag Delete",
                Controller = "Order",
                Action = "DeleteDetailTag"
            });

            logger.Info("PODetailDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Po Detail Delete",
                Controller = "PoDetail",
                Action = "Delete"
            });

            logger.Info("PODetailCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Po Detail Create",
                Controller = "PoDetail",
                Action = "Create"
            });

            logger.Info("PODetailEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Po Detail Edit",
                Controller = "PoDetail",
                Action = "Edit"
            });

            logger.Info("RoleDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Role Delete",
                Controller = "Role",
                Action = "Delete"
            });

            logger.Info("GroupCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Group Create",
                Controller = "Group",
                Action = "Create"
            });

            logger.Info("AccountList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Account Index",
                Controller = "Account",
                Action = "Index"
            });

            logger.Info("AccountEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Account Edit",
                Controller = "Account",
                Action = "Edit"
            });

            logger.Info("GroupList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Group Landing Page",
                Controller = "Group",
                Action = "Index"
            });

            logger.Info("UserList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "User Landing Page",
                Controller = "User",
                Action = "Index"
            });

            // The position of an entry in this list only affects insertion order and log output. A
            // new page can go anywhere before the SaveChanges that follows the last entry.
            logger.Info("AppSettings");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Site Wide Settings",
                Controller = "AppSettings",
                Action = "Edit"
            });

            logger.Info("LicenseView");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "License View",
                Controller = "License",
                Action = "Index"
            });

            logger.Info("APIHelp");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "API Help",
                Controller = "Help",
                Action = "Index"
            });

            logger.Info("HostTriggers");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Host Triggers",
                Controller = "HostTrigger",
                Action = "Index"
            });

            // Host Queue is served by the HostMessage controller, not one named after the
            // Description.
            logger.Info("HostQueue");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Host Queue",
                Controller = "HostMessage",
                Action = "Index"
            });

            logger.Info("GroupEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Group Edit",
                Controller = "Group",
                Action = "Edit"
            });

            logger.Info("UserEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "User Edit",
                Controller = "User",
                Action = "Edit"
            });

            logger.Info("DeviceList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Device List",
                Controller = "Device",
                Action = "Index"
            });

            logger.Info("DeviceEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Device Edit",
                Controller = "Device",
                Action = "Edit"
            });

            logger.Info("ItemManager");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Item Manager",
                Controller = "ItemMaster",
                Action = "ItemManager"
            });

            // Follows the same retirement pattern as Report - Restock. The Item List row is
            // removed, and the entry below puts ItemMaster/Index under the Item Search Description
            // as a new row. Item Search has no log line of its own and is logged under ItemList.
            logger.Info("ItemList");
            var itemList = context.Pages.FirstOrDefault(p => p.Description == "Item List");
            if (itemList != null)
            {
                context.Pages.Remove(itemList);
            }


            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Item Search",
                Controller = "ItemMaster",
                Action = "Index"
            });

            logger.Info("ItemEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Item Edit",
                Controller = "ItemMaster",
                Action = "Edit"
            });

            logger.Info("LocationList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Location List",
                Controller = "Location",
                Action = "Index"
            });

            logger.Info("LocationEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Location Edit",
                Controller = "Location",
                Action = "Edit"
            });

            logger.Info("LocationGenerator");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Location Generator",
                Controller = "Location",
                Action = "Generator"
            });

            logger.Info("ZoneList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Zone List",
                Controller = "Zone",
                Action = "Index"
            });

            logger.Info("ZoneEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Zone Edit",
                Controller = "Zone",
                Action = "Edit"
            });

            logger.Info("CartList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Cart List",
                Controller = "Cart",
                Action = "Index"
            });

            logger.Info("CartEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Cart Edit",
                Controller = "Cart",
                Action = "Edit"
            });

            // The Cart Type pages point at the CartCompartment controller, using Index plus the
            // TypeEdit, TypeCreate and TypeDelete actions.
            logger.Info("CartTypeList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Cart Type List",
                Controller = "CartCompartment",
                Action = "Index"
            });

            logger.Info("CartTypeEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Cart Type Edit",
                Controller = "CartCompartment",
                Action = "TypeEdit"
            });

            logger.Info("VendorList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Vendor List",
                Controller = "Vendor",
                Action = "Index"
            });

            logger.Info("VendorCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Vendor Create",
                Controller = "Vendor",
                Action = "Create"
            });

            logger.Info("VendorEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Vendor Edit",
                Controller = "Vendor",
                Action = "Edit"
            });

            logger.Info("ItemCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Item Create",
                Controller = "ItemMaster",
                Action = "Create"
            });

            logger.Info("LocationCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Location Create",
                Controller = "Location",
                Action = "Create"
            });

            logger.Info("ZoneCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Zone Create",
                Controller = "Zone",
                Action = "Create"
            });

            logger.Info("CartCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Cart Create",
                Controller = "Cart",
                Action = "Create"
            });

            logger.Info("CartTypeCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Cart Type Create",
                Controller = "CartCompartment",
                Action = "TypeCreate"
            });

            logger.Info("DeviceCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Device Create",
                Controller = "Device",
                Action = "Create"
            });

            logger.Info("PrinterList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Printer List",
                Controller = "Printer",
                Action = "Index"
            });

            logger.Info("PrinterCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Printer Create",
                Controller = "Printer",
                Action = "Create"
            });

            logger.Info("UserCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "User Create",
                Controller = "User",
                Action = "Create"
            });

            logger.Info("PrinterEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Printer Edit",
                Controller = "Printer",
                Action = "Edit"
            });

            logger.Info("CartTypeDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Cart Type Delete",
                Controller = "CartCompartment",
                Action = "TypeDelete"
            });

            logger.Info("LocationDelete");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Location Delete",
                Controller = "Location",
                Action = "Delete"
            });

            logger.Info("OrderDetailEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Order Detail Edit",
                Controller = "Order",
                Action = "EditDetail"
            });

            logger.Info("OrderDetailCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Order Detail Create",
                Controller = "Order",
                Action = "CreateDetail"
            });

            logger.Info("OrderList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Order List",
                Controller = "Order",
                Action = "Index"
            });

            logger.Info("OrderCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Order Create",
                Controller = "Order",
                Action = "Create"
            });

            // Order Management maps to the OrderRelease controller, unlike the other order pages
            // that use Order.
            logger.Info("OrderManager");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Order Management",
                Controller = "OrderRelease",
                Action = "Index"
            });

            // This entry is Batch List, but it logs BatchManager again. In the log, this step and
            // the Batch Management step share a label.
            logger.Info("BatchManager");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Batch List",
                Controller = "Batch",
                Action = "Index"
            });

            logger.Info("BatchCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Batch Create",
                Controller = "Batch",
                Action = "Create"
            });

            logger.Info("BatchEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Batch Edit",
                Controller = "Batch",
                Action = "Edit"
            });

            // Cart Type Assign is served by the Batch controller rather than CartCompartment.
            logger.Info("CartTypeAssign");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Cart Type Assign",
                Controller = "Batch",
                Action = "CartTypeAssign"
            });

            logger.Info("OrderEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Order Edit",
                Controller = "Order",
                Action = "Edit"
            });

            logger.Info("BatchBuild");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Batch Build",
                Controller = "Batch",
                Action = "BatchBuild"
            });

            // Report - Shipping is served by Order/Shipping. The DailyShipping page below is
            // removed rather than updated.
            logger.Info("ReportShipping");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Report - Shipping",
                Controller = "Order",
                Action = "Shipping"
            });

            logger.Info("ReportDailyShipping");
            // Removes the DailyShipping report page with no replacement, so after the save below
            // no row carries that Description.
            var dailyShipping = context.Pages.FirstOrDefault(p => p.Description == "Report - DailyShipping");
            if (dailyShipping != null)
            {
                context.Pages.Remove(dailyShipping);
            }

            logger.Info("ReportOrderDiscrepancies");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Report - Order Discrepancies",
                Controller = "Order",
                Action = "Discrepancies"
            });

            logger.Info("ReportUnPicked");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Report - Unpicked",
                Controller = "Order",
                Action = "Unpicked"
            });

            logger.Info("ReportUnverified");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Report - Unverified",
                Controller = "Order",
                Action = "Unverified"
            });

            logger.Info("ReportUnallocatedLines");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Report - Unallocated Lines",
                Controller = "Order",
                Action = "UnallocatedOrders"
            });

            logger.Info("ReportUnallocatedItems");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Report - Unallocated Items",
                Controller = "Order",
                Action = "UnallocatedItems"
            });

            // Order Archive has its own OrderArchive controller.
            logger.Info("OrderArchive");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Order Archive",
                Controller = "OrderArchive",
                Action = "Index"
            });

            logger.Info("RoleList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Role List",
                Controller = "Role",
                Action = "Index"
            });

            logger.Info("PrePick");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Prepick",
                Controller = "Order",
                Action = "PrePick"
            });

            logger.Info("PrintLabels");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Print Labels",
                Controller = "Label",
                Action = "Index"
            });

            logger.Info("POList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Purchase Orders List",
                Controller = "PoHeader",
                Action = "Index"
            });

            logger.Info("POCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Purchase Orders Create",
                Controller = "PoHeader",
                Action = "Create"
            });

            logger.Info("POEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Purchase Orders Edit",
                Controller = "PoHeader",
                Action = "Edit"
            });

            logger.Info("Putaways");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Putaways",
                Controller = "PoHeader",
                Action = "Putaways"
            });

            logger.Info("InventoryList");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Inventory List",
                Controller = "Inventory",
                Action = "Index"
            });

            logger.Info("CycleCountConfirm");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Cycle Count Confirm",
                Controller = "Inventory",
                Action = "CycleCountConfirm"
            });

            logger.Info("RoleEdit");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Role Edit",
                Controller = "Role",
                Action = "Edit"
            });

            logger.Info("RoleCreate");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Role Create",
                Controller = "Role",
                Action = "Create"
            });

            // Host Triggers Edit is the last upsert before the save. Pages added after that save
            // would not be seen by the roles step, which reads pages from the database.
            logger.Info("HostTrigger");
            context.Pages.AddOrUpdate(p => p.Description, new Page {
                Description = "Host Triggers Edit",
                Controller = "HostTrigger",
                Action = "Edit"
            });

            // One save writes every pending page insert, update and removal above. The roles step
            // depends on it, since it reads page rows and their Ids from the database.
            context.SaveChanges();
            logger.Info("Done with Security Pages");

            // **************************************
            // ***** Roles
            // **************************************
            logger.Info("Checking Security Roles");
            // On a database with no roles, creates Admin and gives it a RolePage at Edit for every
            // saved page. No other role is created here.
            if (!context.Roles.Any()) {
                var adminRole = new Role {
                    Name = "Admin"
                };
                context.Roles.Add(adminRole);
                // Pages.ToList() reads the stored pages, so Admin gets one RolePage per page row:
                // every upserted entry plus any older rows this method did not remove.
                context.Pages.ToList().ForEach(page => {
                    var rolePage = new RolePage() {
                        PageId = page.Id,
                        RoleId = adminRole.Id,
                        SecurityLevel = SecurityLevel.Edit
                    };
                    context.RolePages.Add(rolePage);
                });
                // Writes the role and all its RolePage rows in one save.
                context.SaveChanges();
            } else {
                // Later runs only top up the role named exactly Admin. If no such role exists,
                // nothing is granted, and other roles never receive new pages from this method.
                var adminRole = context.Roles.FirstOrDefault(r => r.Name== "Admin");
                if (adminRole != null) {
                    // pageIds is a deferred projection over the RolePages collection. Each
                    // Contains call re-reads the collection, including entries added earlier in
                    // this loop, so a page is never granted twice. Existing entries keep their
                    // current SecurityLevel.
                    var pageIds = adminRole.RolePages.Select(rp => rp.PageId);
                    // Iterating context.Pages queries the database, so only pages saved above are
                    // considered.
                    foreach (Page page in context.Pages) {
                        if (!pageIds.Contains(page.Id)) {
                            var newRolePage = new RolePage {
                                PageId = page.Id,
                                RoleId = adminRole.Id,
                                SecurityLevel = SecurityLevel.Edit
                            };
                            // Added through the navigation collection rather than the RolePages
                            // set. This branch calls no SaveChanges, so the new entries stay
                            // pending on the context until a later save.
                            adminRole.RolePages.Add(newRolePage);
                        }
                    }
                }
            }
            logger.Info("Done with Security Roles");


            // **************************************
            // ***** Cart Compartments
            // **************************************
            logger.Info("Checking Cart Compartments");
            // compartments is the DbSet itself. Add below registers rows on the context, and Any
            // further down queries the database.
            var compartments = context.CartCompartments;
            // cartTypes is an in-memory list of the stored types, and the block below runs only
            // when that list is empty.
            var cartTypes = context.CartTypes.ToList();
            if (!cartTypes.Any()) {
                // Dynamic is a 10 by 10 grid of 100 compartments; PackOne is a 1 by 1 grid with a
                // single compartment.
                var dynamicCart = new CartType {
                    Cols = 10,
                    Rows = 10,
                    Name = "Dynamic",
                    Description = "Dynamic Cart"
                };
                var packOne = new CartType {
                    Cols = 1,
                    Rows = 1,
                    Name = "PackOne",
                    Description = "Pack One Cart"
                };
                // These Adds only grow the local list, not the context, so the save right after
                // has neither type to write. Both types reach the database through the CartType
                // navigation of their compartments, which DbSet.Add brings in as new entities
                // along with the compartment.
                cartTypes.Add(dynamicCart);
                cartTypes.Add(packOne);
                context.SaveChanges();

                // Rows and Cols are nullable, so a type with either one unset gets no
                // compartments.
                if (dynamicCart.Rows != null && dynamicCart.Cols != null) {
                    // Rows are letters counting up from A and columns are numbers from 1, so names
                    // run A1, A2 up to J10 for the 10 by 10 grid. Names stay letters only while
                    // Rows is 26 or fewer, because the character after Z is not a letter.
                    for(var ch = 'A'; ch < 'A' + dynamicCart.Rows; ch++) {
                        for(var i = 1; i < dynamicCart.Cols + 1; i++) {
                            var letter = ch.ToString();
                            var newName = letter+i.ToString();
                            // RowIdx and ColIdx are 1-based, and Sequence numbers the grid row by
                            // row. For example, C4 has RowIdx 3, ColIdx 4 and Sequence 2 * 10 + 4
                            // = 24, so the Dynamic grid runs from 1 to 100 with no gaps.
                            var cartCompartment = new CartCompartment {
                                CartType = dynamicCart,
                                CompartmentName = newName,
                                RowIdx = ch - 'A'+1,
                                ColIdx = i,
                                Sequence = (ch - 'A') * dynamicCart.Cols.Value+i
                            };
                            compartments.Add(cartCompartment);
                        }
                    }
                    // This save inserts the Dynamic type together with its 100 compartments.
                    context.SaveChanges();
                }

                // Same generation for PackOne: the single pass gives compartment A1 with RowIdx 1,
                // ColIdx 1 and Sequence 0 * 1 + 1 = 1.
                if (packOne.Rows != null && packOne.Cols != null) {
                    for(var ch = 'A'; ch < 'A' + packOne.Rows; ch++) {
                        for(var i = 1; i < packOne.Cols + 1; i++) {
                            var letter = ch.ToString();
                            var newName = letter+i.ToString();
                            var cartCompartment = new CartCompartment {
                                CartType = packOne,
                                CompartmentName = newName,
                                RowIdx = ch - 'A'+1,
                                ColIdx = i,
                                Sequence = (ch - 'A') * packOne.Cols.Value+i
                            };
                            compartments.Add(cartCompartment);
                        }
                    }
                    context.SaveChanges();
                }

                // Any queries the database, so it also sees compartments not created above. A
                // sequence of zero or below triggers renumbering for the types in the local list,
                // which here holds only the two types just created.
                if (compartments.Any(c=>c.Sequence<=0)) {
                    foreach (CartType cartType in cartTypes) {
                        // When no compartment of a type has a positive sequence, they are numbered
                        // 1, 2, 3 and so on in the order the collection yields them. A type with
                        // no compartments also lands here, since All is true on an empty set, and
                        // the loop does nothing. This keeps Max below from ever running on an
                        // empty collection.
                        if (cartType.CartCompartments.All(c => c.Sequence <= 0)) {
                            var sequence = 1;
                            foreach (CartCompartment cartCompartment in cartType.CartCompartments) {
                                cartCompartment.Sequence = sequence;
                                sequence++;
                            }
                        } else {
                            // Otherwise positive sequences are kept and the rest are appended
                            // after the highest. For example, 1, 2, 0, -1 become 1, 2, 3, 4, with
                            // the 0 and the -1 taking 3 and 4 in list order.
                            var compartmentsWithNoSequence = cartType.CartCompartments.ToList().FindAll(c => c.Sequence <= 0);
                            var maxSeq = cartType.CartCompartments.ToList().Max(c => c.Sequence);
                            foreach (CartCompartment seqCompartment in compartmentsWithNoSequence) {
                                maxSeq++;
                                seqCompartment.Sequence = maxSeq;
                            }
                        }
                    }
                    // A single save writes all renumbered compartments.
                    context.SaveChanges();
                }
            }
            // Reached whether or not the cart block ran. When cart types already existed, this
            // section only read the type list and changed nothing.
            logger.Info("Done with setting up database");
        }
    }
}
