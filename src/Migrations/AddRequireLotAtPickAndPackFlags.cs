/*
 * Adds two non-nullable boolean columns, RecordLotSerialAtPick and RecordLotSerialAtPack, to
 * dbo.AppSettings; downgrade removes both.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddRequireLotAtPickAndPackFlags : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AppSettings", "RecordLotSerialAtPick", c => c.Boolean(nullable: false));
            AddColumn("dbo.AppSettings", "RecordLotSerialAtPack", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // Down drops the columns in the reverse of the order Up added them.
            DropColumn("dbo.AppSettings", "RecordLotSerialAtPack");
            DropColumn("dbo.AppSettings", "RecordLotSerialAtPick");
        }
    }
}
