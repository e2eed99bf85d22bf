/*
 * Moves the BatchId and CartCompartmentId links from order detail rows to their order header rows
 * and copies the existing values across; Down moves them back. In each direction the data copy
 * runs while both tables still hold the columns, and the constraints and indexes on a column are
 * removed before that column is dropped.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace TabletDirector.Migrations
{
    public sealed class BatchReconfig : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Reads the Target model string from this class's embedded resources.
        /// </summary>
        private readonly ResourceManager Resources = new ResourceManager(typeof(BatchReconfig));

        string IMigrationMetadata.Id
        {
            get { return "201310011444102_BatchReconfig"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            // The foreign keys and indexes on the detail columns are removed first, since SQL
            // Server refuses to drop a column that an index or constraint still references.
            DropForeignKey("dbo.OrderDetails", "BatchId", "dbo.Batches");
            DropForeignKey("dbo.OrderDetails", "CartCompartmentId", "dbo.CartCompartments");
            DropIndex("dbo.OrderDetails", new[] { "BatchId" });
            DropIndex("dbo.OrderDetails", new[] { "CartCompartmentId" });
            
            // c.Int() with no arguments makes the new header columns nullable, so existing headers
            // can hold no value until the copy below fills them.
            AddColumn("dbo.OrderHeaders", "BatchId", c => c.Int());
            AddColumn("dbo.OrderHeaders", "CartCompartmentId", c => c.Int());
            AddForeignKey("dbo.OrderHeaders", "BatchId", "dbo.Batches", "Id");
            AddForeignKey("dbo.OrderHeaders", "CartCompartmentId", "dbo.CartCompartments", "Id");
            CreateIndex("dbo.OrderHeaders", "BatchId");
            CreateIndex("dbo.OrderHeaders", "CartCompartmentId");

            // Because this is an inner join, a header with no detail rows is left out and keeps
            // null in both new columns.
            Sql(@"UPDATE OrderHeaders
                  SET BatchId = OrderDetails.BatchId,
                      CartCompartmentId = OrderDetails.CartCompartmentId
                  FROM OrderHeaders
                  INNER JOIN OrderDetails
                    ON OrderHeaders.Id = OrderDetails.OrderHeaderId");

            // Removes constraints under these names when they are present, since they would block
            // the column drops below; when they are absent the statement does nothing.
            Sql(@"IF EXISTS (SELECT * FROM sys.foreign_keys WHERE name = 'FK_OrderDetails_Batches_BatchId')
                  ALTER TABLE OrderDetails DROP CONSTRAINT [FK_OrderDetails_Batches_BatchId]");

            Sql(@"IF EXISTS (SELECT * FROM sys.foreign_keys WHERE name = 'FK_OrderDetails_CartCompartments_CartCompartmentId')
                  ALTER TABLE OrderDetails DROP CONSTRAINT [FK_OrderDetails_CartCompartments_CartCompartmentId]");

            DropColumn("dbo.OrderDetails", "BatchId");
            DropColumn("dbo.OrderDetails", "CartCompartmentId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.OrderDetails", "CartCompartmentId", c => c.Int());
            AddColumn("dbo.OrderDetails", "BatchId", c => c.Int());

            // Runs while the header columns still exist, so each detail row takes its own header's
            // values.
            Sql(@"UPDATE OrderDetails
                  SET BatchId = OrderHeaders.BatchId,
                      CartCompartmentId = OrderHeaders.CartCompartmentId
                  FROM OrderDetails
                  INNER JOIN OrderHeaders
                    ON OrderHeaders.Id = OrderDetails.OrderHeaderId");

            DropIndex("dbo.OrderHeaders", new[] { "CartCompartmentId" });
            DropIndex("dbo.OrderHeaders", new[] { "BatchId" });
            DropForeignKey("dbo.OrderHeaders", "CartCompartmentId", "dbo.CartCompartments");
            DropForeignKey("dbo.OrderHeaders", "BatchId", "dbo.Batches");
            DropColumn("dbo.OrderHeaders", "CartCompartmentId");
            DropColumn("dbo.OrderHeaders", "BatchId");
            CreateIndex("dbo.OrderDetails", "CartCompartmentId");
            CreateIndex("dbo.OrderDetails", "BatchId");
            AddForeignKey("dbo.OrderDetails", "CartCompartmentId", "dbo.CartCompartments", "Id");
            AddForeignKey("dbo.OrderDetails", "BatchId", "dbo.Batches", "Id");
        }
    }
}
