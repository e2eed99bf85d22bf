using System.Data.Entity;
using System.Data.Entity.Migrations;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Models
{
    /// <summary>
    /// A site's database. The parameterless constructor uses the "DataContext" connection string;
    /// the other takes a site's connection string.
    /// </summary>
    public class DataContext : DbContext
    {
        public DataContext() : base("DataContext")
        {
        }

        public DataContext(string connectionString) : base(connectionString)
        {
        }

        public DbSet<AppSettings> AppSettings { get; set; }
        public DbSet<Area> Areas { get; set; }
        public DbSet<Batch> Batches { get; set; }
        public DbSet<CartCompartment> CartCompartments { get; set; }
        public DbSet<CartType> CartTypes { get; set; }
        public DbSet<Cart> Carts { get; set; }
        public DbSet<ChartSettings> ChartSettings { get; set; }
        public DbSet<ColorConfig> ColorConfigs { get; set; }
        public DbSet<CustomFieldLabel> CustomFieldLabels { get; set; }
        public DbSet<CycleCount> CycleCounts { get; set; }
        public DbSet<Device> Devices { get; set; }
        public DbSet<Group> Groups { get; set; }
        public DbSet<HistoryLog> HistoryLogs { get; set; }
        public DbSet<HostMessage> HostMessages { get; set; }
        public DbSet<HostTrigger> HostTriggers { get; set; }
        public DbSet<Inventory> Inventories { get; set; }
        public DbSet<ItemAlias> ItemAliases { get; set; }
        public DbSet<ItemMaster> ItemMasters { get; set; }
        public DbSet<ItemMetadata> ItemMetadata { get; set; }
        public DbSet<Location> Locations { get; set; }
        public DbSet<OrderArchive> OrderArchives { get; set; }
        public DbSet<OrderDetailLotSerial> OrderDetailLotSerials { get; set; }
        public DbSet<OrderDetailPick> OrderDetailPicks { get; set; }
        public DbSet<OrderDetail> OrderDetails { get; set; }
        public DbSet<OrderHeader> OrderHeaders { get; set; }
        public DbSet<Page> Pages { get; set; }
        public DbSet<PoDetailReceipt> PoDetailReceipts { get; set; }
        public DbSet<PoDetail> PoDetails { get; set; }
        public DbSet<PoHeader> PoHeaders { get; set; }
        public DbSet<PrintMessage> PrintMessages { get; set; }
        public DbSet<PrintStation> PrintStations { get; set; }
        public DbSet<Printer> Printers { get; set; }
        public DbSet<Queue> QueueRecords { get; set; }
        public DbSet<RolePage> RolePages { get; set; }
        public DbSet<Role> Roles { get; set; }
        public DbSet<ShippingBoxItem> ShippingBoxItems { get; set; }
        public DbSet<ShippingBox> ShippingBoxes { get; set; }
        public DbSet<UserZone> UserZones { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<Vendor> Vendors { get; set; }
        public DbSet<Zone> Zones { get; set; }

        public void SetModified(object entity)
        {
            Entry(entity).State = EntityState.Modified;
        }

        public void SetDetached(object entity)
        {
            Entry(entity).State = EntityState.Detached;
        }

        /// <summary>
        /// Brings the site database named by the connection string to the latest migration and
        /// runs the seed; a new database gets its tables from the model first.
        /// </summary>
        public static void MigrateContext(string connectionString)
        {
            var configuration = new Migrations.Configuration();
            ModelDatabase.CreateIfNew(configuration, connectionString);
            new DbMigrator(configuration).Update();
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ItemAlias>().ToTable("ItemAlias")
                .HasMany(a => a.ItemMasters).WithMany(i => i.ItemAliases)
                .Map(m => m.ToTable("ItemAliasItemMasters").MapLeftKey("ItemAlias_Id").MapRightKey("ItemMaster_Id"));
            modelBuilder.Entity<ItemMaster>().HasMany(i => i.DedicatedLocations).WithMany()
                .Map(m => m.ToTable("ItemMasterLocations").MapLeftKey("ItemMaster_Id").MapRightKey("Location_Id"));
            modelBuilder.Entity<ItemMaster>().HasMany(i => i.Zones).WithMany()
                .Map(m => m.ToTable("ItemMasterZones").MapLeftKey("ItemMaster_Id").MapRightKey("Zone_Id"));
            modelBuilder.Entity<CartType>().HasMany(t => t.Carts).WithMany(c => c.CartTypes)
                .Map(m => m.ToTable("CartTypeCarts").MapLeftKey("CartType_Id").MapRightKey("Cart_Id"));

            modelBuilder.Entity<ItemMaster>().HasOptional(i => i.HomeLocation).WithMany(l => l.HomeForItems).HasForeignKey(i => i.HomeLocationId);
            modelBuilder.Entity<Location>().HasOptional(l => l.HomeLocation).WithMany(l => l.PrePickLocations).Map(m => m.MapKey("HomeLocationId"));
            modelBuilder.Entity<OrderDetail>().HasOptional(d => d.HomeLocation).WithMany(l => l.HomeOrderDetails).HasForeignKey(d => d.HomeLocationId);
            modelBuilder.Entity<OrderDetail>().HasOptional(d => d.PickLocation).WithMany(l => l.PickOrderDetails).HasForeignKey(d => d.PickLocationId);

            modelBuilder.Entity<ItemMaster>().Property(i => i.ItemWeight).HasPrecision(18, 6);
            modelBuilder.Entity<ItemMaster>().Property(i => i.ItemCube).HasPrecision(18, 6);
            modelBuilder.Entity<ItemMaster>().Property(i => i.UnitCost).HasPrecision(18, 6);

            modelBuilder.Entity<RolePage>().HasKey(rp => new { rp.RoleId, rp.PageId });
        }
    }
}
