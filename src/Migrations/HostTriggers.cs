namespace TabletDirector.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class HostTriggers : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(HostTriggers));
        
        string IMigrationMetadata.Id
        {
            get { return "201405071910391_HostTriggers"; }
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
            CreateTable(
                "dbo.HostMessages",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        HostTriggerId = c.Int(nullable: false),
                        Message = c.String(),
                        Response = c.String(),
                        AllocationsId = c.Int(nullable: false),
                        AllocationItemId = c.Int(nullable: false),
                        Lpn = c.String(),
                        LocationId = c.Int(nullable: false),
                        DateCreated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.HostTriggers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TriggerStatus = c.Int(nullable: false),
						TriggerType = c.Int(nullable: false),
						QueueWriteTo = c.Int(nullable: false),
                        Url = c.String(),
						HttpMethod = c.Int(nullable: false),
                        DataFormat = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            DropColumn("dbo.AppSettings", "ShippingBoxLpnPrintMethod");
            DropColumn("dbo.AppSettings", "EnablePrintService");
            DropColumn("dbo.AppSettings", "PrintServiceUrl");
            DropColumn("dbo.AppSettings", "EnableHostService");
            DropColumn("dbo.AppSettings", "HostServiceUrl");
            DropColumn("dbo.ShippingBoxes", "BoxType");

			foreach (var enumType in Enum.GetValues(typeof(Models.DatabaseModels.HostTriggerType)))
			{
				if ((Models.DatabaseModels.HostTriggerType)enumType 
					!= Models.DatabaseModels.HostTriggerType.AllocationStatus
					&& (Models.DatabaseModels.HostTriggerType)enumType
					!= Models.DatabaseModels.HostTriggerType.StagedItem
					&& (Models.DatabaseModels.HostTriggerType)enumType
					!= Models.DatabaseModels.HostTriggerType.BatchComplete
					&& (Models.DatabaseModels.HostTriggerType)enumType
					!= Models.DatabaseModels.HostTriggerType.PoComplete
					&& (Models.DatabaseModels.HostTriggerType)enumType
					!= Models.DatabaseModels.HostTriggerType.WeightCalculated
					&& (Models.DatabaseModels.HostTriggerType)enumType
					!= Models.DatabaseModels.HostTriggerType.ReprintMessage
					&& (Models.DatabaseModels.HostTriggerType)enumType
					!= Models.DatabaseModels.HostTriggerType.OrderLock
					&& (Models.DatabaseModels.HostTriggerType)enumType
					!= Models.DatabaseModels.HostTriggerType.PackOneComplete)
					Sql("INSERT INTO HostTriggers (TriggerStatus, TriggerType, QueueWriteTo, HttpMethod, DataFormat) VALUES (0, " + (int)enumType + ", 0, 0, 0);");
			}
        }
        
        public override void Down()
        {
            AddColumn("dbo.ShippingBoxes", "BoxType", c => c.String());
            AddColumn("dbo.AppSettings", "HostServiceUrl", c => c.String());
            AddColumn("dbo.AppSettings", "EnableHostService", c => c.Boolean(nullable: false));
            AddColumn("dbo.AppSettings", "PrintServiceUrl", c => c.String());
            AddColumn("dbo.AppSettings", "EnablePrintService", c => c.Boolean(nullable: false));
            AddColumn("dbo.AppSettings", "ShippingBoxLpnPrintMethod", c => c.Int(nullable: false));
            DropTable("dbo.HostTriggers");
            DropTable("dbo.HostMessages");
        }
    }
}
