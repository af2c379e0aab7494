namespace FecpakG2DataSync.AuthDataContextMigrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class v322 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(v322));
        
        string IMigrationMetadata.Id
        {
            get { return "201807152254149_v3.2.2"; }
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
