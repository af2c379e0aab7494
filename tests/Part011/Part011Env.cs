using System;
using System.IO;
using FecpakG2DataSync.Helpers;
using Xunit;

namespace Enterprise.Tests.Part011
{
    [CollectionDefinition("Part011", DisableParallelization = true)]
    public class Part011Collection { }

    /// <summary>
    /// Per test: a stand-in lab web API that WebFactory points at, and an empty folder for the
    /// local database files (the application data folder follows XDG_CONFIG_HOME under Mono).
    /// </summary>
    public class Part011Env : IDisposable
    {
        public LabApiStandIn Api { get; } = new LabApiStandIn();
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "p011-" + Guid.NewGuid().ToString("N"));
        private readonly string _configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public Part011Env()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "cfg"));
            WebFactory.UrlBase = Api.UrlBase;
            WebFactory.TGID = null;
            WebFactory.Client = null;
            WebFactory.Staff = null;
            WebFactory.AdminStaff = null;
            WebFactory.Rep = null;
        }

        public void Dispose()
        {
            Api.Dispose();
            WebFactory.UrlBase = null;
            WebFactory.Client = null;
            WebFactory.Staff = null;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}
