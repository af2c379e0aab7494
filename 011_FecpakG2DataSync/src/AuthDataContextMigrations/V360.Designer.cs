namespace FecpakG2DataSync.AuthDataContextMigrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class V360 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(V360));
        
        string IMigrationMetadata.Id
        {
            get { return "202202160318414_V3.6.0"; }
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
