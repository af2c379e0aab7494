using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace FecpakG2DataSync.AuthDataContextMigrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class initial : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(initial));

        public override void Up()
        {
            CreateTable(
                "dbo.ClientAuths",
                c => new
                    {
                        KeyId = c.Int(nullable: false, identity: true),
                        ClientCode = c.String(maxLength: 4000),
                        Password = c.Binary(maxLength: 4000),
                        SecondaryPassword = c.String(maxLength: 4000),
                        IsClient = c.Boolean(),
                        SaveFrequency = c.Int(nullable: false),
                        UploadFrequency = c.String(maxLength: 4000),
                        DownloadFrequency = c.String(maxLength: 4000),
                        BackupOnSave = c.Boolean(nullable: false),
                        CheckListCode = c.String(maxLength: 4000),
                        FollowupCode = c.String(maxLength: 4000),
                        UseFredOnMedicineEntry = c.Boolean(nullable: false),
                        LoadOnDispensingTab = c.Boolean(nullable: false),
                        Aip = c.String(maxLength: 4000),
                        DataConnectionState = c.Int(),
                    })
                .PrimaryKey(t => t.KeyId);
            
            CreateTable(
                "dbo.StaffAuths",
                c => new
                    {
                        KeyId = c.Int(nullable: false, identity: true),
                        UserName = c.String(maxLength: 4000),
                        DisplayName = c.String(maxLength: 4000),
                        Password = c.Binary(maxLength: 4000),
                        IsPrivileged = c.Int(nullable: false),
                        CanChangeNote = c.Boolean(nullable: false),
                        CanChangeForms = c.Boolean(nullable: false),
                        CanFilter = c.Boolean(nullable: false),
                        CanDownload = c.Boolean(nullable: false),
                        CanSync = c.Boolean(nullable: false),
                        BackDate = c.Boolean(nullable: false),
                        CanDelete = c.Boolean(nullable: false),
                        CanRoam = c.Boolean(nullable: false),
                        CanApproveOrder = c.Boolean(nullable: false),
                        ReceiveConsumption = c.Boolean(nullable: false),
                        ReceiveReceipt = c.Boolean(nullable: false),
                        ReceiveStock = c.Boolean(nullable: false),
                        ReceiveOrder = c.Boolean(nullable: false),
                        SendConsumption = c.Boolean(nullable: false),
                        SendReceipt = c.Boolean(nullable: false),
                        SendStock = c.Boolean(nullable: false),
                        SendOrder = c.Boolean(nullable: false),
                        ViewLinkSummary = c.Boolean(nullable: false),
                        Upload = c.Boolean(nullable: false),
                        ViewFacilityMonthlyConsumption = c.Boolean(nullable: false),
                        ViewConsumptionSummary = c.Boolean(nullable: false),
                        ViewReceiptSummary = c.Boolean(nullable: false),
                        BackupAndRestoreDatabase = c.Boolean(nullable: false),
                        RecalculateReportingRate = c.Boolean(nullable: false),
                        ManageEquipment = c.Boolean(nullable: false),
                        ManageEmrHandoverCommodities = c.Boolean(nullable: false),
                        ViewStockLedger = c.Boolean(nullable: false),
                        ViewActiveViewPage = c.Boolean(nullable: false),
                        AlterActiveViewSelection = c.Boolean(nullable: false),
                        PrintActiveView = c.Boolean(nullable: false),
                        ImportData = c.Boolean(nullable: false),
                        RunDbSqlQueries = c.Boolean(nullable: false),
                        BluetoothReceiveConsumption = c.Boolean(nullable: false),
                        BluetoothSendConsumption = c.Boolean(nullable: false),
                        SendDashBoardNote = c.Boolean(nullable: false),
                        ReceiveDashBoardNote = c.Boolean(nullable: false),
                        PrintConsumption = c.Boolean(nullable: false),
                        ViewClientReport = c.Boolean(nullable: false),
                        SendDashBoardMessage = c.Boolean(nullable: false),
                        ReceiveDashBoardMessage = c.Boolean(nullable: false),
                        ReconsileReceipt = c.Boolean(nullable: false),
                        ViewStockOutSummary = c.Boolean(nullable: false),
                        ManageUser = c.Boolean(nullable: false),
                        ReturnToVendor = c.Boolean(nullable: false),
                        SendSupplyPlan = c.Boolean(nullable: false),
                        PublishSupplyPlan = c.Boolean(nullable: false),
                        ApproveSupplyPlan = c.Boolean(nullable: false),
                        ManageStores = c.Boolean(nullable: false),
                        SwitchDatabase = c.Int(),
                        AddOrUpdateBarcode = c.String(maxLength: 4000),
                        CanPrintOrder = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.KeyId);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.StaffAuths");
            DropTable("dbo.ClientAuths");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201807152238404_initial"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
