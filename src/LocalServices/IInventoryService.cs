using System;
using System.Collections.Generic;
using System.Web;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ServiceModels;
using System.Linq;

namespace TabletDirector.LocalServices
{
    /// <summary>
    /// Contract for stock quantities per location and item. Db has a public setter, so whoever
    /// holds the service can replace the DataContext it works against. In GetInventory, a null
    /// locationId or itemMasterId means all locations or all items, so passing null for both asks
    /// for every inventory row. Add, Update, Move and Adjust take an optional createDateTime: bulk
    /// callers supply it to avoid duplicate inventory rows, and null leaves the timestamp unset by
    /// the caller. DeleteInventory and MoveInventory only clear a location when their flag is true;
    /// by default the location stays assigned. The mutating methods report their outcome as a bool.
    /// GetRestockItems and GetZoneReplenishment work on the forward pick zone unless a zoneId or
    /// itemId narrows them.
    /// </summary>
    public interface IInventoryService
    {
        /// <summary>
        /// Is the forward pick zone tracking quantities
        /// </summary>
        bool IsQuantityTracked();

        /// <summary>
        /// Are inventory quantities stored in the inventory table
        /// </summary>
        bool IsInventoryStored();

        /// <summary>
        /// Do we report inventory quantities as a part of assignment
        /// </summary>
        bool IsQuantityReported();

        /// <summary>
        /// Db context
        /// </summary>
        DataContext Db { get; set; }

        /// <summary>
        /// Get inventory
        /// </summary>
        /// <param name="locationId">null for all locations</param>
        /// <param name="itemMasterId">null for all items</param>
        List<Inventory> GetInventory(int? locationId, int? itemMasterId);
        
        /// <summary>
        /// Get inventory quantity
        /// </summary>
        int GetInventoryQuantity(int locationId, int itemMasterId);

        /// <summary>
        /// Delete inventory
        /// </summary>
        /// <param name="emptyLocation">true to clear the assignedtoid from the location</param>
        bool DeleteInventory(int locationId, int itemMasterId, int quantity, bool emptyLocation = false);

        /// <summary>
        /// Delete all inventory in the system
        /// </summary>
        bool DeleteAllInventory();

        /// <summary>
        /// Clear the inventory for an itemmaster in a location
        /// </summary>
        bool ClearInventory(int locationId, int itemMasterId);

        /// <summary>
        /// Add inventory
        /// </summary>
        /// <param name="createDateTime">supply for bulk operations to avoid dupes in inventory</param>
        bool AddInventory(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime);
        
        /// <summary>
        /// Update inventory
        /// </summary>
        /// <param name="createDateTime">supply for bulk operations to avoid dupes in inventory</param>
        bool UpdateInventory(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime);

        /// <summary>
        /// Move inventory
        /// </summary>
        /// <param name="createDateTime">supply for bulk operations to avoid dupes in inventory</param>
        /// <param name="emptyFromLocation">true to clear the "from" location</param>
        bool MoveInventory(int fromLocationId, int toLocationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime, bool emptyFromLocation = false);

        /// <summary>
        /// Adjust inventory
        /// </summary>
        /// <param name="createDateTime">supply for bulk operations to avoid dupes in inventory</param>
        bool AdjustInventory(int locationId, int itemMasterId, int newQuantity, int? userId, DateTime? createDateTime);
        
        /// <summary>
        /// Get all items in inventory that require restocking in the forward pick zone
        /// </summary>
        List<RestockLocation> GetRestockItems();

        /// <summary>
        /// Get all items in inventory that require restocking for a zone
        /// </summary>
        List<RestockLocation> GetRestockItems(int zoneId);

        /// <summary>
        /// Add inventory item to our restock queue
        /// </summary>
        void AddRestockQueueRecord(Inventory inventory);

        /// <summary>
        /// Get inventory locations in zones that can contribute to the forward pick zone
        /// </summary>
        List<RestockLocation> GetZoneReplenishment();
        
        /// <summary>
        /// Get inventory locations in zones that can contribute to the forward pick zone
        /// </summary>
        List<RestockLocation> GetZoneReplenishment(int itemId);

        /// <summary>
        /// Get inventory locations in zones that can contribute to the forward pick zone with soft allocated quantity
        /// </summary>
        List<RestockLocation> GetZoneReplenishmentWithSoftAllocation();
        
        /// <summary>
        /// Get inventory locations in zones that can contribute to the forward pick zone with soft allocated quantity
        /// </summary>
        /// <param name="start">Cycle count start date</param>
        /// <param name="end">Cycle count end date</param>
        List<RestockLocation> GetZoneReplenishmentWithSoftAllocation(DateTime start, DateTime end);
    }
}
