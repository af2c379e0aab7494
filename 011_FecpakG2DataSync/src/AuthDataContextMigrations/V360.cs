/*
 * Adds a ClientEmail string column of up to 4000 characters to the ClientAuths table; Down removes
 * it again.
 */
namespace FecpakG2DataSync.AuthDataContextMigrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class V360 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ClientAuths", "ClientEmail", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Dropping the column discards any stored emails.
            DropColumn("dbo.ClientAuths", "ClientEmail");
        }
    }
}
