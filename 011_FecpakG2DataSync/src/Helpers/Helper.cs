/*
 * Works out where the local databases live and builds contexts for them. IsBeta picks the folder,
 * the current WebFactory.Client picks the client database, and an agent id from the staff member
 * or client picks the lab-lite and shared databases. Every path is recomputed on each read, so a
 * context created before IsBeta or the WebFactory user is set opens a different file, such as the
 * id-0 one.
 */
using System;
using ObvoTia.Helpers;
using ObvoTia.Extensions;

using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Sync;

namespace FecpakG2DataSync.Helpers
{
    public class Helper
    {
        /// <summary>
        /// Static and process-wide: changing it moves every path below, but only for later reads.
        /// </summary>
        private static bool _isBeta;
        public static bool IsBeta
        {
            get
            {
                return Helper._isBeta;
            }
            set
            {
                Helper._isBeta = value;
            }
        }
        public static string DbDirectory
        {
            get
            {
                // Beta builds use a separate folder, for example
                // "...\LorvaTec\FecpakG2-Beta", so their data stays apart from release data.
                return string.Format("{0}\\LorvaTec\\FecpakG2{1}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), (IsBeta) ? "-Beta" : "");
            }
        }

        /// <summary>
        /// Returns the database file that the database is stored in.
        /// </summary>
        public static string DbFile
        {
            get
            {

                // With no client the id stays 0, giving FecpakG2Local_ClientData-0.db; client 42
                // gives FecpakG2Local_ClientData-42.db.
                int clientId = 0;
                if (WebFactory.Client != null)
                    clientId = WebFactory.Client.ClientID;

                return string.Format("{0}\\FecpakG2Local_ClientData-{1}.db", DbDirectory, clientId);
            }
        }

        public static string ConnectionString
        {
            // The Max Database Size = 512 setting is passed to the data provider along with the
            // path; the shared connection string leaves it out.
            get { return string.Format("Data Source={0};Max Database Size = 512;", DbFile); }
        }


        /// <summary>
        /// creates a context using the correct connection string.
        /// </summary>
        public static FecpakG2DataSyncContext CreateContext()
        {
            // Each call returns a new context on the file DbFile names at that moment.
            return new FecpakG2DataSyncContext(ConnectionString);
        }



        public static string LabLiteDbFile
        {
            get
            {
                int agentId = 0;
                // When DesignMode.InDesignMode is true, the id starts at 1 instead of 0, but a
                // staff or client agent id still overrides it.
                if (DesignMode.InDesignMode)
                    agentId = 1;

                // A staff agent id wins over the client's: staff agent 7 with client agent 3 gives
                // FecpakG2Local_LabLite_Agent-7.db. With neither, the id stays 0, or 1 in design
                // mode.
                if (WebFactory.Staff != null && WebFactory.Staff.AgentId != null)
                {
                    agentId = WebFactory.Staff.AgentId.Value;  // Use the agent Id of the staff member instead.
                }
                else if (WebFactory.Client != null)
                {
                    if (WebFactory.Client.AgentId != null)
                    {
                        agentId = WebFactory.Client.AgentId.Value;
                    }
                }

                return string.Format("{0}\\FecpakG2Local_LabLite_Agent-{1}.db", DbDirectory, agentId);
            }
        }

        public static string LabLiteConnectionString
        {
            get { return string.Format("Data Source={0};Max Database Size = 512;", LabLiteDbFile); }
        }

        public static FecpakG2LabLiteDataSyncContext CreateLabLiteContext()
        {
            return new FecpakG2LabLiteDataSyncContext(LabLiteConnectionString);
        }




        public static string SharedDbFile
        {
            get
            {
                int agentId = 0;
                if (DesignMode.InDesignMode)
                    agentId = 1;

                // Uses the same agent choice as LabLiteDbFile, so both agent files carry one id
                // and sit side by side in DbDirectory.
                if (WebFactory.Staff != null && WebFactory.Staff.AgentId != null)
                {
                    agentId = WebFactory.Staff.AgentId.Value;  // Use the agent Id of the staff member instead.
                }
                else if (WebFactory.Client != null)
                {
                    if (WebFactory.Client.AgentId != null)
                    {
                        agentId = WebFactory.Client.AgentId.Value;
                    }
                }

                return string.Format("{0}\\FecpakG2Local_Shared_Agent-{1}.db", DbDirectory, agentId);
            }
        }



        public static string SharedConnectionString
        {
            get { return string.Format("Data Source={0}", SharedDbFile); }
        }




        public static FecpakG2SharedDataSyncContext CreateSharedContext()
        {
            return new FecpakG2SharedDataSyncContext(SharedConnectionString);
        }
    }
}
