/*
 * Builds and removes the whole initial database schema in one Entity Framework 6 code-first
 * migration: seventeen tables arranged around a DetailsPortfolios hub, a small document library,
 * and standalone config, notification and per-user display tables. Up records one CreateTable
 * operation per table and chains each table's primary key, foreign keys and indexes onto it; EF
 * turns the recorded operations into SQL when the migrator applies the migration. Nine record
 * tables share their primary key with DetailsPortfolios, so each of their rows pairs one-to-one
 * with a portfolio and is removed with it by cascade. Down undoes Up in dependency order:
 * constraints first, then indexes, then tables.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    public sealed partial class Init : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Runs when the migrator moves the database forward to this migration. The calls below do
        /// not touch the database as they run; each adds an operation to the migration's list, and
        /// EF generates SQL from that list afterwards. A column that does not pass nullable: false
        /// is created nullable. On SQL Server, c.String() without maxLength becomes nvarchar(max),
        /// so only the four string columns given maxLength: 128 have a length limit.
        /// </summary>
        public override void Up()
        {
            // Hub table: the nine shared-key tables below point their primary keys at
            // DetailsPortfolioId, so a portfolio row must exist before any of them can hold a row
            // with the same id. PriceSafId is a plain nullable int with no constraint here,
            // separate from the key link that PriceSAFs has. Apart from the key, AddedAt is the
            // only NOT NULL column, so every insert must supply it.
            CreateTable(
                "dbo.DetailsPortfolios",
                c => new
                    {
                        DetailsPortfolioId = c.Int(nullable: false, identity: true),
                        PriceSafId = c.Int(),
                        Title = c.String(),
                        Volume1Section = c.String(),
                        Volume2 = c.String(),
                        Volume3 = c.String(),
                        Volume4 = c.String(),
                        Volume5 = c.String(),
                        Volume6 = c.String(),
                        Volume7 = c.String(),
                        Volume8 = c.String(),
                        Volume9 = c.String(),
                        Volume10 = c.String(),
                        AddedAt = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.DetailsPortfolioId);
            
            // DetailsPortfolioId is required, but no foreign key or index is declared on it. The
            // database therefore does not check that the portfolio exists, and deleting a
            // portfolio does not remove these rows.
            CreateTable(
                "dbo.LinkedFiles",
                c => new
                    {
                        LinkedFileId = c.Int(nullable: false, identity: true),
                        DetailsPortfolioId = c.Int(nullable: false),
                        File = c.String(),
                    })
                .PrimaryKey(t => t.LinkedFileId);
            
            // Each document must belong to one group and one file type. Both foreign keys cascade,
            // so deleting a DocumentGroups or DocumentFileTypes row also deletes its documents.
            // The two Index calls add nonclustered indexes on the foreign-key columns, which serve
            // lookups of a group's or file type's documents. Size and Revision are stored as free
            // text, and Private and Status are required.
            CreateTable(
                "dbo.Documents",
                c => new
                    {
                        DocumentId = c.Int(nullable: false, identity: true),
                        GroupId = c.Int(nullable: false),
                        Name = c.String(),
                        UploadDate = c.DateTime(nullable: false),
                        Author = c.String(),
                        Size = c.String(),
                        Revision = c.String(),
                        FileType_FileTypeId = c.Int(nullable: false),
                        FilePath = c.String(),
                        Private = c.Boolean(nullable: false),
                        Status = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.DocumentId)
                .ForeignKey("dbo.DocumentFileTypes", t => t.FileType_FileTypeId, cascadeDelete: true)
                .ForeignKey("dbo.DocumentGroups", t => t.GroupId, cascadeDelete: true)
                .Index(t => t.GroupId)
                .Index(t => t.FileType_FileTypeId);
            
            // Lookup table for Documents.FileType_FileTypeId. Name and FileIconPath are both
            // optional, and nothing stops two rows from having the same Name.
            CreateTable(
                "dbo.DocumentFileTypes",
                c => new
                    {
                        FileTypeId = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        FileIconPath = c.String(),
                    })
                .PrimaryKey(t => t.FileTypeId);
            
            // The database does not check ParentId against DocumentGroupId, so a value naming a
            // missing group is accepted, and deleting a group leaves rows that still point at it.
            // AllowedRoles is a single nvarchar(max) value, and how roles are encoded in it is up
            // to the code that writes it.
            CreateTable(
                "dbo.DocumentGroups",
                c => new
                    {
                        DocumentGroupId = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        AllowedRoles = c.String(),
                        ParentId = c.Int(),
                    })
                .PrimaryKey(t => t.DocumentGroupId);
            
            // Shared-key table: PriceSAFId is both the primary key and the foreign key to
            // DetailsPortfolios. A row is accepted only if a portfolio with the same id exists,
            // and each portfolio has at most one row here. For example, deleting portfolio 7
            // cascades to PriceSAFs row 7 and to row 7 of every other shared-key table. The Index
            // call adds a nonclustered index on the same column that already forms the primary
            // key. RowId is nvarchar(128) rather than max, and CurrentPrice is text, not a number.
            CreateTable(
                "dbo.PriceSAFs",
                c => new
                    {
                        PriceSAFId = c.Int(nullable: false, identity: true),
                        DMISID = c.String(),
                        RowId = c.String(maxLength: 128),
                        Discrepancy = c.String(),
                        DateAdded = c.DateTime(),
                        DateReceived = c.DateTime(),
                        DMIM = c.String(),
                        Media = c.String(),
                        LIN = c.String(),
                        NSN = c.String(),
                        EquipmentName = c.String(),
                        Quantity = c.Int(nullable: false),
                        ExportClassification = c.String(),
                        CurrentPrice = c.String(),
                        PackagingInfo = c.String(),
                        ContractNr = c.String(),
                        DateEstimated = c.DateTime(nullable: false),
                        IsProgrammed = c.Boolean(),
                        PriceSAFRevision = c.String(),
                        CatalogDate = c.String(),
                        IPC = c.String(),
                        PriceUnitOfIssue = c.String(),
                        Classification = c.String(),
                        ArchivedDateTime = c.DateTime(),
                        IsArchived = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.PriceSAFId)
                .ForeignKey("dbo.DetailsPortfolios", t => t.PriceSAFId, cascadeDelete: true)
                .Index(t => t.PriceSAFId);
            
            // Same shared-key pattern as PriceSAFs. Quantity and ReceivedQuantity are strings
            // while QuantityAvailable is a required int, so arithmetic across them needs the
            // strings parsed first. DocumentNr is limited to 128 characters.
            CreateTable(
                "dbo.ShortageSummaryTDs",
                c => new
                    {
                        ShortageSummaryTDId = c.Int(nullable: false, identity: true),
                        DocumentNr = c.String(maxLength: 128),
                        NSN = c.String(),
                        ItemName = c.String(),
                        ShortName = c.String(),
                        DateReceived = c.DateTime(),
                        Discrepancy = c.String(),
                        DateAdded = c.DateTime(),
                        Quantity = c.String(),
                        ReceivedQuantity = c.String(),
                        QuantityAvailable = c.Int(nullable: false),
                        ExportClassification = c.String(),
                        Remarks = c.String(),
                    })
                .PrimaryKey(t => t.ShortageSummaryTDId)
                .ForeignKey("dbo.DetailsPortfolios", t => t.ShortageSummaryTDId, cascadeDelete: true)
                .Index(t => t.ShortageSummaryTDId);
            
            // The shared key with DetailsPortfolios means this table holds at most one row per
            // portfolio, despite its plural name.
            CreateTable(
                "dbo.ShortageSummaryTDItems",
                c => new
                    {
                        ShortageSummaryTDItemId = c.Int(nullable: false, identity: true),
                        NomenclatureQuantityOnHand = c.String(),
                        Remarks = c.String(),
                    })
                .PrimaryKey(t => t.ShortageSummaryTDItemId)
                .ForeignKey("dbo.DetailsPortfolios", t => t.ShortageSummaryTDItemId, cascadeDelete: true)
                .Index(t => t.ShortageSummaryTDItemId);
            
            // One manual record per portfolio through the shared key. ReceivedQty is the only
            // required column apart from the key, and every date column is nullable, so a row can
            // be saved before any dates are known.
            CreateTable(
                "dbo.EquipmentManuals",
                c => new
                    {
                        EquipmentManualId = c.Int(nullable: false, identity: true),
                        TISUPsFor = c.String(),
                        LOALCNr = c.String(),
                        ALPubsDt = c.DateTime(),
                        ALPubTitle = c.String(),
                        NSN = c.String(),
                        ELINPrefixedBySW = c.String(),
                        FormerELINNr = c.String(),
                        ReceivedQty = c.Int(nullable: false),
                        ReceivedDt = c.DateTime(),
                        ClassNr = c.String(),
                        SupplyStatus = c.String(),
                        Publication = c.String(),
                        RevDt = c.DateTime(),
                        RevNr = c.String(),
                        CREFNr = c.String(),
                        ChangeNr = c.String(),
                        ChangeDt = c.DateTime(),
                        Remarks = c.String(),
                        RowId = c.String(maxLength: 128),
                        DateAdded = c.DateTime(),
                    })
                .PrimaryKey(t => t.EquipmentManualId)
                .ForeignKey("dbo.DetailsPortfolios", t => t.EquipmentManualId, cascadeDelete: true)
                .Index(t => t.EquipmentManualId);
            
            // Checklist row, one per portfolio through the shared key. Every Boolean column here
            // is a nullable bit, so each flag has three states (null, false and true), and code
            // reading them must handle null. FormDate is the only required column besides the key.
            CreateTable(
                "dbo.DA12_28Individual",
                c => new
                    {
                        DA12_28IndividualId = c.Int(nullable: false, identity: true),
                        Appointment = c.Boolean(),
                        Publication = c.Boolean(),
                        Tag = c.Boolean(),
                        PackingList = c.Boolean(),
                        ShortageAnnex = c.Boolean(),
                        DataSheet = c.Boolean(),
                        ChangeTransmittalOrder = c.Boolean(),
                        MaximumAuthorizedAllowanceList = c.Boolean(),
                        MismatchOrDamagedNotice = c.Boolean(),
                        QualityDeficiencyReport = c.Boolean(),
                        PriceSAF = c.Boolean(),
                        Amendment = c.Boolean(),
                        SerialNumberListOrExplanation = c.Boolean(),
                        DD728 = c.Boolean(),
                        JointMovementOrder = c.Boolean(),
                        SIDR = c.Boolean(),
                        MEIReport = c.Boolean(),
                        IRANOrCIRANRequest = c.Boolean(),
                        Appendix = c.Boolean(),
                        AdditionalSheetsNr = c.Boolean(),
                        DD1348 = c.Boolean(),
                        CatalogChangeSheet = c.Boolean(),
                        Outline = c.Boolean(),
                        CalibrationData = c.Boolean(),
                        Wireless = c.Boolean(),
                        Other = c.Boolean(),
                        NonPropertyStatement = c.Boolean(),
                        ModificationWorkOrder = c.Boolean(),
                        FormNr = c.String(),
                        FormDate = c.DateTime(nullable: false),
                        NonTransmittal = c.Boolean(),
                    })
                .PrimaryKey(t => t.DA12_28IndividualId)
                .ForeignKey("dbo.DetailsPortfolios", t => t.DA12_28IndividualId, cascadeDelete: true)
                .Index(t => t.DA12_28IndividualId);
            
            // Shared key again, so despite the plural name this table stores at most one row per
            // portfolio. FilePage is required, while ReceivedDt and NextDUE are nullable dates.
            CreateTable(
                "dbo.DA12_28Items",
                c => new
                    {
                        DA12_28ItemsId = c.Int(nullable: false, identity: true),
                        CoNr = c.String(),
                        FilePage = c.Int(nullable: false),
                        Volume = c.String(),
                        BinNr = c.String(),
                        SBML = c.String(),
                        CdNr = c.String(),
                        DocAuth = c.String(),
                        Title = c.String(),
                        Rev = c.String(),
                        ReceivedDt = c.DateTime(),
                        NextDUE = c.DateTime(),
                    })
                .PrimaryKey(t => t.DA12_28ItemsId)
                .ForeignKey("dbo.DetailsPortfolios", t => t.DA12_28ItemsId, cascadeDelete: true)
                .Index(t => t.DA12_28ItemsId);
            
            // One log row per portfolio through the shared key. Sheets, TotalRevisionSheets,
            // NumberOfPages, RevNr and SecurityReleasePurged are required, while FilePage,
            // SecurityReleaseDocumentation and LogSheet are nullable ints. RevNr is an int here
            // but a string in EquipmentManuals, so comparing the two needs a conversion.
            CreateTable(
                "dbo.LOGListItems",
                c => new
                    {
                        LOGListItemId = c.Int(nullable: false, identity: true),
                        DocNr = c.String(),
                        ItemName = c.String(),
                        SoftwareVersionLevel = c.String(),
                        Sheets = c.Int(nullable: false),
                        InitialInstallationToolbox = c.String(),
                        FilePage = c.Int(),
                        SecurityReleaseDocumentation = c.Int(),
                        SecurityReleasePurged = c.Boolean(nullable: false),
                        LogDate = c.DateTime(),
                        PurgeDate = c.DateTime(),
                        TotalRevisionSheets = c.Int(nullable: false),
                        Remarks = c.String(),
                        RowNr = c.String(),
                        RevDate = c.DateTime(),
                        NumberOfPages = c.Int(nullable: false),
                        PurgeDateChangeANR = c.DateTime(),
                        CSTONr = c.String(),
                        CSTODate = c.DateTime(),
                        ClassNr = c.String(),
                        Publication = c.String(),
                        ChangeANRNr = c.String(),
                        LogSheet = c.Int(),
                        RevNr = c.Int(nullable: false),
                        DateAdded = c.DateTime(),
                    })
                .PrimaryKey(t => t.LOGListItemId)
                .ForeignKey("dbo.DetailsPortfolios", t => t.LOGListItemId, cascadeDelete: true)
                .Index(t => t.LOGListItemId);
            
            // Shared key with DetailsPortfolios. Remarks is capped at nvarchar(128), while Remarks
            // in the other tables is nvarchar(max), so SQL Server rejects longer text here. Each
            // of the four required *NMC int columns is paired with a nullable text column for the
            // same item. TrainingMaterialSheets and TotalSubscriptionsDistribution are also
            // required.
            CreateTable(
                "dbo.NMCSA08ReceivedItems",
                c => new
                    {
                        NMCSA08ReceivedItemsId = c.Int(nullable: false, identity: true),
                        Condition = c.String(),
                        NMCExplanation = c.String(),
                        UIC = c.String(),
                        Media = c.String(),
                        NSN = c.String(),
                        TripTicketNr = c.String(),
                        ItemName = c.String(),
                        TrainingMaterialSheets = c.Int(nullable: false),
                        AuditMediaDevice = c.String(),
                        PublicationRevDt = c.DateTime(),
                        M = c.String(),
                        S = c.String(),
                        Y = c.String(),
                        OrganicStorageLocation = c.String(),
                        SRCNr = c.String(),
                        CodeJ = c.String(),
                        TotalSubscriptionsDistribution = c.Int(nullable: false),
                        DA17_28_EditionDt = c.DateTime(),
                        Remarks = c.String(maxLength: 128),
                        DateReceived = c.DateTime(),
                        ReceiptTS = c.DateTime(),
                        SerialNr = c.String(),
                        DailyDataAuditKitLevel = c.String(),
                        DailyDataAuditKitNMC = c.Int(nullable: false),
                        EQodSP_TMDE_IAGLevel = c.String(),
                        EQodSP_TMDE_IAGNMC = c.Int(nullable: false),
                        TypedataPlateOpticalRetinal = c.String(),
                        TypedataPlateOpticalRetinalNMC = c.Int(nullable: false),
                        TypedataPlateSelfAligningTiltRadiometer = c.String(),
                        TypedataPlateSelfAligningTiltRadiometerNMC = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.NMCSA08ReceivedItemsId)
                .ForeignKey("dbo.DetailsPortfolios", t => t.NMCSA08ReceivedItemsId, cascadeDelete: true)
                .Index(t => t.NMCSA08ReceivedItemsId);
            
            // Largest shared-key table, holding at most one summary per portfolio. Most entries
            // are a text column paired with a Qty int column, and every Qty column is NOT NULL
            // with no default, so each insert must give all of them a value. LatestChange is the
            // only date and is nullable.
            CreateTable(
                "dbo.TabletDirectorSummaries",
                c => new
                    {
                        TabletDirectorSummaryId = c.Int(nullable: false, identity: true),
                        MI = c.Int(nullable: false),
                        CTO = c.Int(nullable: false),
                        AM = c.Int(nullable: false),
                        MediaCount = c.Int(nullable: false),
                        OriginalPackagingIdentification = c.String(),
                        OriginalPackagingIdentificationQty = c.Int(nullable: false),
                        TestMeasurementDiagnosticEquipment = c.String(),
                        TestMeasurementDiagnosticEquipmentQty = c.Int(nullable: false),
                        BenchToolIdentification = c.String(),
                        OrganicBKDIdentification = c.String(),
                        UnitTrainingSetQty = c.Int(nullable: false),
                        HandReceipt = c.String(),
                        HandReceiptQty = c.Int(nullable: false),
                        FunctionalCheckRecord = c.String(),
                        FunctionalCheckRecordQty = c.Int(nullable: false),
                        GMChapter = c.String(),
                        GMChapterQty = c.Int(nullable: false),
                        BMI1Chapter = c.String(),
                        BMI1ChapterQty = c.Int(nullable: false),
                        BMI2S2ChapterBit = c.String(),
                        BMI2S2ChapterBitQty = c.Int(nullable: false),
                        BMI2S2Chapter = c.String(),
                        BMI2S2ChapterQty = c.Int(nullable: false),
                        BMI3Chapter = c.String(),
                        BMI3ChapterQty = c.Int(nullable: false),
                        BmiNmcChapter = c.String(),
                        BmiNmcChapterQty = c.Int(nullable: false),
                        BmiProgramMaintenanceTraCard = c.String(),
                        BmiProgramMaintenanceTraCardQty = c.Int(nullable: false),
                        BmiProgramMaintenanceControlUnit = c.String(),
                        BmiProgramMaintenanceControlUnitQty = c.Int(nullable: false),
                        ProgramMaintenanceShortBit = c.String(),
                        ProgramMaintenanceShortBitQty = c.Int(nullable: false),
                        BTR = c.String(),
                        OTR = c.String(),
                        ITR = c.String(),
                        ALOTELR = c.String(),
                        TR = c.String(),
                        TRASD = c.String(),
                        OrganicMaintenanceMedia = c.String(),
                        OrganicMaintenanceMediaQty = c.Int(nullable: false),
                        TPR = c.String(),
                        CPR = c.String(),
                        EMIUpdateCard = c.String(),
                        EMIUpdateCardQty = c.Int(nullable: false),
                        MTOE = c.String(),
                        MTOEQty = c.Int(nullable: false),
                        OrganicPropertyBook = c.String(),
                        OrganicPropertyBookItems = c.Int(nullable: false),
                        SampleReorderPartsBoxes = c.String(),
                        SampleReorderPartsBoxesTotalQty = c.Int(nullable: false),
                        SSSG = c.String(),
                        DataPlateFuses = c.String(),
                        PackagingLabelTestMeasurementDiagnostic = c.String(),
                        PackagingLabelTestMeasurementDiagnosticQty = c.Int(nullable: false),
                        NextHigherAssemblyLabel = c.String(),
                        NextHigherAssemblyLabelQty = c.Int(nullable: false),
                        RemovableMediaDeviceHolder = c.String(),
                        RemovableMediaDeviceHolderQty = c.Int(nullable: false),
                        TerminalMediaDeviceHolder = c.String(),
                        TerminalMediaDeviceHolderQty = c.Int(nullable: false),
                        MaintenanceMediaDeviceHolder = c.String(),
                        MaintenanceMediaDeviceHolderQty = c.Int(nullable: false),
                        OrganicShelter = c.String(),
                        OrganicShelterQty = c.Int(nullable: false),
                        SupportEquipment = c.String(),
                        SupportEquipmentQty = c.Int(nullable: false),
                        RemoteControl = c.String(),
                        RemoteControlQty = c.Int(nullable: false),
                        RequisitionShippingDocuments = c.String(),
                        MarkOuterShippingContainer = c.String(),
                        CustomerReceivingAcceptance = c.String(),
                        CustomerReceivingAcceptanceQty = c.Int(nullable: false),
                        OtherBk = c.String(),
                        OtherDocuments = c.String(),
                        LatestChange = c.DateTime(),
                        RelatedInformation = c.String(),
                    })
                .PrimaryKey(t => t.TabletDirectorSummaryId)
                .ForeignKey("dbo.DetailsPortfolios", t => t.TabletDirectorSummaryId, cascadeDelete: true)
                .Index(t => t.TabletDirectorSummaryId);
            
            // Name/value store with no unique constraint on Name, so the database allows duplicate
            // names, and any reader must decide which row to use.
            CreateTable(
                "dbo.Config",
                c => new
                    {
                        ConfigId = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        Value = c.String(),
                    })
                .PrimaryKey(t => t.ConfigId);
            
            // UserId and Entity are free strings with no foreign key, so messages stay in place
            // when the user or entity they name is removed. TimeStamp and IsNew are required.
            CreateTable(
                "dbo.NotificationMessages",
                c => new
                    {
                        NotificationMessageId = c.Int(nullable: false, identity: true),
                        Code = c.String(),
                        Message = c.String(),
                        TimeStamp = c.DateTime(nullable: false),
                        IsNew = c.Boolean(nullable: false),
                        UserId = c.String(),
                        Entity = c.String(),
                    })
                .PrimaryKey(t => t.NotificationMessageId);
            
            // User, Page and Field are plain nvarchar(max) strings with no unique constraint or
            // index. The database therefore allows two rows for the same combination, and filters
            // on these columns scan the table. Index, IsSortable, ShowField and IsParent are
            // required.
            CreateTable(
                "dbo.UserDisplaySettings",
                c => new
                    {
                        UserDisplaySettingsId = c.Int(nullable: false, identity: true),
                        Page = c.String(),
                        Field = c.String(),
                        Header = c.String(),
                        Index = c.Int(nullable: false),
                        IsSortable = c.Boolean(nullable: false),
                        ShowField = c.Boolean(nullable: false),
                        IsParent = c.Boolean(nullable: false),
                        User = c.String(),
                    })
                .PrimaryKey(t => t.UserDisplaySettingsId);
            
        }
        
        /// <summary>
        /// Runs when the migrator rolls back past this migration. It removes eleven foreign keys,
        /// eleven indexes and seventeen tables, matching one for one what Up adds.
        /// </summary>
        public override void Down()
        {
            // Foreign keys go first because SQL Server refuses to drop a table that another
            // table's foreign key still references. Once every constraint is gone, the table drops
            // below no longer depend on each other. Each call names the dependent table, its
            // column and the principal table, from which EF derives the same default constraint
            // name it generated in Up.
            DropForeignKey("dbo.Documents", "GroupId", "dbo.DocumentGroups");
            DropForeignKey("dbo.Documents", "FileType_FileTypeId", "dbo.DocumentFileTypes");
            // The nine shared-key links to DetailsPortfolios; removing them is what allows
            // DetailsPortfolios to be dropped at the end.
            DropForeignKey("dbo.TabletDirectorSummaries", "TabletDirectorSummaryId", "dbo.DetailsPortfolios");
            DropForeignKey("dbo.NMCSA08ReceivedItems", "NMCSA08ReceivedItemsId", "dbo.DetailsPortfolios");
            DropForeignKey("dbo.LOGListItems", "LOGListItemId", "dbo.DetailsPortfolios");
            DropForeignKey("dbo.DA12_28Items", "DA12_28ItemsId", "dbo.DetailsPortfolios");
            DropForeignKey("dbo.DA12_28Individual", "DA12_28IndividualId", "dbo.DetailsPortfolios");
            DropForeignKey("dbo.EquipmentManuals", "EquipmentManualId", "dbo.DetailsPortfolios");
            DropForeignKey("dbo.ShortageSummaryTDItems", "ShortageSummaryTDItemId", "dbo.DetailsPortfolios");
            DropForeignKey("dbo.ShortageSummaryTDs", "ShortageSummaryTDId", "dbo.DetailsPortfolios");
            DropForeignKey("dbo.PriceSAFs", "PriceSAFId", "dbo.DetailsPortfolios");
            // Indexes come next. Each is again named by table and column, so EF derives the same
            // default IX_ names that Up produced.
            DropIndex("dbo.Documents", new[] { "FileType_FileTypeId" });
            DropIndex("dbo.Documents", new[] { "GroupId" });
            DropIndex("dbo.TabletDirectorSummaries", new[] { "TabletDirectorSummaryId" });
            DropIndex("dbo.NMCSA08ReceivedItems", new[] { "NMCSA08ReceivedItemsId" });
            DropIndex("dbo.LOGListItems", new[] { "LOGListItemId" });
            DropIndex("dbo.DA12_28Items", new[] { "DA12_28ItemsId" });
            DropIndex("dbo.DA12_28Individual", new[] { "DA12_28IndividualId" });
            DropIndex("dbo.EquipmentManuals", new[] { "EquipmentManualId" });
            DropIndex("dbo.ShortageSummaryTDItems", new[] { "ShortageSummaryTDItemId" });
            DropIndex("dbo.ShortageSummaryTDs", new[] { "ShortageSummaryTDId" });
            DropIndex("dbo.PriceSAFs", new[] { "PriceSAFId" });
            // Tables are dropped last, in exact reverse order of creation. Dropping a table
            // discards its rows, so rolling back this migration loses all data held in these
            // seventeen tables.
            DropTable("dbo.UserDisplaySettings");
            DropTable("dbo.NotificationMessages");
            DropTable("dbo.Config");
            DropTable("dbo.TabletDirectorSummaries");
            DropTable("dbo.NMCSA08ReceivedItems");
            DropTable("dbo.LOGListItems");
            DropTable("dbo.DA12_28Items");
            DropTable("dbo.DA12_28Individual");
            DropTable("dbo.EquipmentManuals");
            DropTable("dbo.ShortageSummaryTDItems");
            DropTable("dbo.ShortageSummaryTDs");
            DropTable("dbo.PriceSAFs");
            DropTable("dbo.DocumentGroups");
            DropTable("dbo.DocumentFileTypes");
            // Documents is dropped after DocumentGroups and DocumentFileTypes, which works only
            // because its two foreign keys were removed at the top of Down.
            DropTable("dbo.Documents");
            DropTable("dbo.LinkedFiles");
            // DetailsPortfolios goes last, after every table whose key pointed at it.
            DropTable("dbo.DetailsPortfolios");
        }
    }
}
