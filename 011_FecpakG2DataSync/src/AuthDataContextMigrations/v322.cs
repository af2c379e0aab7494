/*
 * Adds an AgentName string column of up to 4000 characters to the StaffAuths table; Down drops it,
 * discarding stored names.
 */
namespace FecpakG2DataSync.AuthDataContextMigrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class v322 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.StaffAuths", "AgentName", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.StaffAuths", "AgentName");
        }
    }
}
