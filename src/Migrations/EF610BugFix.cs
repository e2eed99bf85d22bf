/*
 * Drops fifty-one single-column indexes across 22 tables and creates them again under the same
 * names, in both Up and Down. Each DropIndex builds its target name from the column list by the
 * Entity Framework convention "IX_" plus the column names joined with underscores, and each
 * one-column CreateIndex produces that same name, so every create restores exactly what its
 * matching drop removed. All drops run before any create, and the creates walk the drop list in
 * reverse. Because Down repeats Up statement for statement, applying or reverting this migration
 * leaves the same set of indexes.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class EF610BugFix : DbMigration
    {
        /// <summary>
        /// Works in two phases, every drop first and then every create. On any one table the drop
        /// of a name such as IX_UserId has to come before the create of that name, because SQL
        /// Server rejects a second index with the same name on the same table.
        /// </summary>
        public override void Up()
        {
            // The column array only serves to name the index: this call issues a DROP INDEX for
            // IX_ItemMaster_Id on dbo.ZoneItemMasters. If no index of that name exists on that
            // table, the statement fails and the migration stops there.
            DropIndex("dbo.ZoneItemMasters", new[] { "ItemMaster_Id" });
            DropIndex("dbo.ZoneItemMasters", new[] { "Zone_Id" });
            // IX_UserId is dropped here and again on Inventories, UserZones and OrderDetailPicks;
            // index names only need to be unique within a table, so the table argument decides
            // which one goes.
            DropIndex("dbo.CycleCounts", new[] { "UserId" });
            DropIndex("dbo.CycleCounts", new[] { "ItemMasterId" });
            DropIndex("dbo.CycleCounts", new[] { "LocationId" });
            DropIndex("dbo.ShippingBoxes", new[] { "OrderHeaderId" });
            DropIndex("dbo.ShippingBoxItems", new[] { "OrderDetailId" });
            DropIndex("dbo.ShippingBoxItems", new[] { "ShippingBoxId" });
            DropIndex("dbo.OrderDetailTags", new[] { "OrderDetailId" });
            DropIndex("dbo.OrderDetailLotSerials", new[] { "OrderDetailId" });
            DropIndex("dbo.ItemSlots", new[] { "LocationId" });
            DropIndex("dbo.ItemSlots", new[] { "ItemMasterId" });
            DropIndex("dbo.ItemAlias", new[] { "ItemMasterId" });
            DropIndex("dbo.UserZones", new[] { "ZoneId" });
            DropIndex("dbo.UserZones", new[] { "UserId" });
            DropIndex("dbo.OrderDetailPicks", new[] { "OrderDetailId" });
            DropIndex("dbo.OrderDetailPicks", new[] { "UserId" });
            DropIndex("dbo.Devices", new[] { "LocationId" });
            DropIndex("dbo.PoHeaders", new[] { "DeviceId" });
            // PoHeaders and Groups each carry their own IX_VendorId, and each is dropped by its
            // own call.
            DropIndex("dbo.PoHeaders", new[] { "VendorId" });
            DropIndex("dbo.Groups", new[] { "VendorId" });
            DropIndex("dbo.Users", new[] { "GroupId" });
            DropIndex("dbo.Inventories", new[] { "LocationId" });
            DropIndex("dbo.Inventories", new[] { "ItemMasterId" });
            DropIndex("dbo.Inventories", new[] { "UserId" });
            DropIndex("dbo.PoDetails", new[] { "ItemMasterId" });
            DropIndex("dbo.PoDetails", new[] { "PoHeaderId" });
            // The six PoDetailReceipts indexes are dropped by six calls, one per column. One call
            // listing all six columns would target a single composite index named
            // IX_PutawayUserId_PutawayLocationId_... instead, which is not the index these calls
            // remove.
            DropIndex("dbo.PoDetailReceipts", new[] { "PutawayUserId" });
            DropIndex("dbo.PoDetailReceipts", new[] { "PutawayLocationId" });
            DropIndex("dbo.PoDetailReceipts", new[] { "ReceivedUserId" });
            DropIndex("dbo.PoDetailReceipts", new[] { "ReceivedCartId" });
            DropIndex("dbo.PoDetailReceipts", new[] { "ReceivedLocationId" });
            DropIndex("dbo.PoDetailReceipts", new[] { "PoDetailId" });
            DropIndex("dbo.Carts", new[] { "CartTypeId" });
            // OrderDetails has nine single-column indexes, the most of any table here; all nine go
            // before any of them is rebuilt.
            DropIndex("dbo.OrderDetails", new[] { "OverrideZoneId" });
            DropIndex("dbo.OrderDetails", new[] { "VerifiedUserId" });
            DropIndex("dbo.OrderDetails", new[] { "PreviousCartId" });
            DropIndex("dbo.OrderDetails", new[] { "CurrentCartId" });
            DropIndex("dbo.OrderDetails", new[] { "HomeLocationId" });
            DropIndex("dbo.OrderDetails", new[] { "PickLocationId" });
            DropIndex("dbo.OrderDetails", new[] { "ItemMasterId" });
            DropIndex("dbo.OrderDetails", new[] { "DeviceId" });
            DropIndex("dbo.OrderDetails", new[] { "OrderHeaderId" });
            DropIndex("dbo.Locations", new[] { "HomeLocationId" });
            DropIndex("dbo.Locations", new[] { "OrderHeaderId" });
            DropIndex("dbo.Locations", new[] { "ZoneId" });
            DropIndex("dbo.CartCompartments", new[] { "CartTypeId" });
            DropIndex("dbo.OrderHeaders", new[] { "CartCompartmentId" });
            DropIndex("dbo.OrderHeaders", new[] { "BatchId" });
            DropIndex("dbo.OrderHeaders", new[] { "CartTypeId" });
            // Last drop of the first phase. From here until each matching create runs, the table
            // has no index on that column.
            DropIndex("dbo.OrderHeaders", new[] { "VendorId" });
            // A one-column CreateIndex builds a non-unique, non-clustered index with the
            // conventional name, here IX_VendorId on dbo.OrderHeaders, the same index the final
            // drop above removed. Each later create likewise answers the drop that sits the same
            // distance from the end of the drop list.
            CreateIndex("dbo.OrderHeaders", "VendorId");
            CreateIndex("dbo.OrderHeaders", "CartTypeId");
            CreateIndex("dbo.OrderHeaders", "BatchId");
            CreateIndex("dbo.OrderHeaders", "CartCompartmentId");
            CreateIndex("dbo.CartCompartments", "CartTypeId");
            CreateIndex("dbo.Locations", "ZoneId");
            CreateIndex("dbo.Locations", "OrderHeaderId");
            CreateIndex("dbo.Locations", "HomeLocationId");
            CreateIndex("dbo.OrderDetails", "OrderHeaderId");
            CreateIndex("dbo.OrderDetails", "DeviceId");
            CreateIndex("dbo.OrderDetails", "ItemMasterId");
            CreateIndex("dbo.OrderDetails", "PickLocationId");
            // Locations also gets an IX_HomeLocationId, created a few lines above; the two share a
            // name without conflict because they sit on different tables.
            CreateIndex("dbo.OrderDetails", "HomeLocationId");
            CreateIndex("dbo.OrderDetails", "CurrentCartId");
            CreateIndex("dbo.OrderDetails", "PreviousCartId");
            CreateIndex("dbo.OrderDetails", "VerifiedUserId");
            CreateIndex("dbo.OrderDetails", "OverrideZoneId");
            CreateIndex("dbo.Carts", "CartTypeId");
            // Rebuilt as six separate single-column indexes, matching the six separate drops, so
            // every column again has its own index.
            CreateIndex("dbo.PoDetailReceipts", "PoDetailId");
            CreateIndex("dbo.PoDetailReceipts", "ReceivedLocationId");
            CreateIndex("dbo.PoDetailReceipts", "ReceivedCartId");
            CreateIndex("dbo.PoDetailReceipts", "ReceivedUserId");
            CreateIndex("dbo.PoDetailReceipts", "PutawayLocationId");
            CreateIndex("dbo.PoDetailReceipts", "PutawayUserId");
            CreateIndex("dbo.PoDetails", "PoHeaderId");
            CreateIndex("dbo.PoDetails", "ItemMasterId");
            CreateIndex("dbo.Inventories", "UserId");
            CreateIndex("dbo.Inventories", "ItemMasterId");
            CreateIndex("dbo.Inventories", "LocationId");
            // Users and Groups each regain one index, on GroupId and VendorId.
            CreateIndex("dbo.Users", "GroupId");
            CreateIndex("dbo.Groups", "VendorId");
            CreateIndex("dbo.PoHeaders", "VendorId");
            CreateIndex("dbo.PoHeaders", "DeviceId");
            CreateIndex("dbo.Devices", "LocationId");
            CreateIndex("dbo.OrderDetailPicks", "UserId");
            CreateIndex("dbo.OrderDetailPicks", "OrderDetailId");
            CreateIndex("dbo.UserZones", "UserId");
            CreateIndex("dbo.UserZones", "ZoneId");
            CreateIndex("dbo.ItemAlias", "ItemMasterId");
            CreateIndex("dbo.ItemSlots", "ItemMasterId");
            CreateIndex("dbo.ItemSlots", "LocationId");
            CreateIndex("dbo.OrderDetailLotSerials", "OrderDetailId");
            CreateIndex("dbo.OrderDetailTags", "OrderDetailId");
            CreateIndex("dbo.ShippingBoxItems", "ShippingBoxId");
            CreateIndex("dbo.ShippingBoxItems", "OrderDetailId");
            CreateIndex("dbo.ShippingBoxes", "OrderHeaderId");
            CreateIndex("dbo.CycleCounts", "LocationId");
            CreateIndex("dbo.CycleCounts", "ItemMasterId");
            CreateIndex("dbo.CycleCounts", "UserId");
            // Column names go through unchanged, so the index is named IX_Zone_Id; a DropIndex for
            // this column must use exactly this spelling to find it again.
            CreateIndex("dbo.ZoneItemMasters", "Zone_Id");
            // Once this create runs, all 51 indexes exist again under the names they had before Up
            // began.
            CreateIndex("dbo.ZoneItemMasters", "ItemMaster_Id");
        }
        
        /// <summary>
        /// Drops exactly the indexes Up created, in the same order Up dropped them, and then
        /// recreates the same single-column indexes so the rollback leaves them in place.
        /// </summary>
        public override void Down()
        {
            // Each drop here mirrors a CreateIndex in Up. When a create is added to Up, a matching
            // drop and create belong here.
            DropIndex("dbo.ZoneItemMasters", new[] { "ItemMaster_Id" });
            // Same drop sequence as Up, entry for entry; as there, every index is gone before any
            // is rebuilt.
            DropIndex("dbo.ZoneItemMasters", new[] { "Zone_Id" });
            DropIndex("dbo.CycleCounts", new[] { "UserId" });
            DropIndex("dbo.CycleCounts", new[] { "ItemMasterId" });
            DropIndex("dbo.CycleCounts", new[] { "LocationId" });
            DropIndex("dbo.ShippingBoxes", new[] { "OrderHeaderId" });
            DropIndex("dbo.ShippingBoxItems", new[] { "OrderDetailId" });
            DropIndex("dbo.ShippingBoxItems", new[] { "ShippingBoxId" });
            DropIndex("dbo.OrderDetailTags", new[] { "OrderDetailId" });
            DropIndex("dbo.OrderDetailLotSerials", new[] { "OrderDetailId" });
            DropIndex("dbo.ItemSlots", new[] { "LocationId" });
            DropIndex("dbo.ItemSlots", new[] { "ItemMasterId" });
            DropIndex("dbo.ItemAlias", new[] { "ItemMasterId" });
            DropIndex("dbo.UserZones", new[] { "ZoneId" });
            DropIndex("dbo.UserZones", new[] { "UserId" });
            DropIndex("dbo.OrderDetailPicks", new[] { "OrderDetailId" });
            DropIndex("dbo.OrderDetailPicks", new[] { "UserId" });
            DropIndex("dbo.Devices", new[] { "LocationId" });
            DropIndex("dbo.PoHeaders", new[] { "DeviceId" });
            DropIndex("dbo.PoHeaders", new[] { "VendorId" });
            DropIndex("dbo.Groups", new[] { "VendorId" });
            DropIndex("dbo.Users", new[] { "GroupId" });
            DropIndex("dbo.Inventories", new[] { "LocationId" });
            DropIndex("dbo.Inventories", new[] { "ItemMasterId" });
            DropIndex("dbo.Inventories", new[] { "UserId" });
            DropIndex("dbo.PoDetails", new[] { "ItemMasterId" });
            DropIndex("dbo.PoDetails", new[] { "PoHeaderId" });
            DropIndex("dbo.PoDetailReceipts", new[] { "PutawayUserId" });
            DropIndex("dbo.PoDetailReceipts", new[] { "PutawayLocationId" });
            DropIndex("dbo.PoDetailReceipts", new[] { "ReceivedUserId" });
            DropIndex("dbo.PoDetailReceipts", new[] { "ReceivedCartId" });
            DropIndex("dbo.PoDetailReceipts", new[] { "ReceivedLocationId" });
            DropIndex("dbo.PoDetailReceipts", new[] { "PoDetailId" });
            DropIndex("dbo.Carts", new[] { "CartTypeId" });
            // The nine OrderDetails drops keep Up's order, from OverrideZoneId back to
            // OrderHeaderId.
            DropIndex("dbo.OrderDetails", new[] { "OverrideZoneId" });
            DropIndex("dbo.OrderDetails", new[] { "VerifiedUserId" });
            DropIndex("dbo.OrderDetails", new[] { "PreviousCartId" });
            DropIndex("dbo.OrderDetails", new[] { "CurrentCartId" });
            DropIndex("dbo.OrderDetails", new[] { "HomeLocationId" });
            DropIndex("dbo.OrderDetails", new[] { "PickLocationId" });
            DropIndex("dbo.OrderDetails", new[] { "ItemMasterId" });
            DropIndex("dbo.OrderDetails", new[] { "DeviceId" });
            DropIndex("dbo.OrderDetails", new[] { "OrderHeaderId" });
            DropIndex("dbo.Locations", new[] { "HomeLocationId" });
            DropIndex("dbo.Locations", new[] { "OrderHeaderId" });
            DropIndex("dbo.Locations", new[] { "ZoneId" });
            DropIndex("dbo.CartCompartments", new[] { "CartTypeId" });
            DropIndex("dbo.OrderHeaders", new[] { "CartCompartmentId" });
            DropIndex("dbo.OrderHeaders", new[] { "BatchId" });
            DropIndex("dbo.OrderHeaders", new[] { "CartTypeId" });
            DropIndex("dbo.OrderHeaders", new[] { "VendorId" });
            // The create phase is identical to Up's, so reverting past this migration rebuilds
            // IX_VendorId and the other fifty exactly as Up left them, rather than leaving the
            // tables without these indexes.
            CreateIndex("dbo.OrderHeaders", "VendorId");
            CreateIndex("dbo.OrderHeaders", "CartTypeId");
            CreateIndex("dbo.OrderHeaders", "BatchId");
            CreateIndex("dbo.OrderHeaders", "CartCompartmentId");
            CreateIndex("dbo.CartCompartments", "CartTypeId");
            CreateIndex("dbo.Locations", "ZoneId");
            CreateIndex("dbo.Locations", "OrderHeaderId");
            CreateIndex("dbo.Locations", "HomeLocationId");
            CreateIndex("dbo.OrderDetails", "OrderHeaderId");
            CreateIndex("dbo.OrderDetails", "DeviceId");
            CreateIndex("dbo.OrderDetails", "ItemMasterId");
            CreateIndex("dbo.OrderDetails", "PickLocationId");
            CreateIndex("dbo.OrderDetails", "HomeLocationId");
            CreateIndex("dbo.OrderDetails", "CurrentCartId");
            CreateIndex("dbo.OrderDetails", "PreviousCartId");
            CreateIndex("dbo.OrderDetails", "VerifiedUserId");
            CreateIndex("dbo.OrderDetails", "OverrideZoneId");
            CreateIndex("dbo.Carts", "CartTypeId");
            CreateIndex("dbo.PoDetailReceipts", "PoDetailId");
            CreateIndex("dbo.PoDetailReceipts", "ReceivedLocationId");
            CreateIndex("dbo.PoDetailReceipts", "ReceivedCartId");
            CreateIndex("dbo.PoDetailReceipts", "ReceivedUserId");
            CreateIndex("dbo.PoDetailReceipts", "PutawayLocationId");
            CreateIndex("dbo.PoDetailReceipts", "PutawayUserId");
            CreateIndex("dbo.PoDetails", "PoHeaderId");
            CreateIndex("dbo.PoDetails", "ItemMasterId");
            CreateIndex("dbo.Inventories", "UserId");
            CreateIndex("dbo.Inventories", "ItemMasterId");
            CreateIndex("dbo.Inventories", "LocationId");
            CreateIndex("dbo.Users", "GroupId");
            CreateIndex("dbo.Groups", "VendorId");
            CreateIndex("dbo.PoHeaders", "VendorId");
            CreateIndex("dbo.PoHeaders", "DeviceId");
            CreateIndex("dbo.Devices", "LocationId");
            CreateIndex("dbo.OrderDetailPicks", "UserId");
            CreateIndex("dbo.OrderDetailPicks", "OrderDetailId");
            CreateIndex("dbo.UserZones", "UserId");
            CreateIndex("dbo.UserZones", "ZoneId");
            CreateIndex("dbo.ItemAlias", "ItemMasterId");
            CreateIndex("dbo.ItemSlots", "ItemMasterId");
            CreateIndex("dbo.ItemSlots", "LocationId");
            CreateIndex("dbo.OrderDetailLotSerials", "OrderDetailId");
            CreateIndex("dbo.OrderDetailTags", "OrderDetailId");
            CreateIndex("dbo.ShippingBoxItems", "ShippingBoxId");
            CreateIndex("dbo.ShippingBoxItems", "OrderDetailId");
            CreateIndex("dbo.ShippingBoxes", "OrderHeaderId");
            CreateIndex("dbo.CycleCounts", "LocationId");
            CreateIndex("dbo.CycleCounts", "ItemMasterId");
            CreateIndex("dbo.CycleCounts", "UserId");
            CreateIndex("dbo.ZoneItemMasters", "Zone_Id");
            // Last create of Down; calling Up and then Down issues the same 204 statements, half
            // drops and half creates.
            CreateIndex("dbo.ZoneItemMasters", "ItemMaster_Id");
        }
    }
}
