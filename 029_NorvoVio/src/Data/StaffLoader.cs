/*
 * Fetches one agent's staff from the staff API rather than the lookup maintenance API that the
 * other loaders here call.
 */
using System;
using System.Collections.Generic;
using NorvoVio.Models;
using NotificationMessageModule.Data;

namespace NorvoVio.Data
{
    /// <summary>
    /// Loads the staff members of one agent.
    /// </summary>
    public class StaffLoader : DataLoaderBase<StaffLoader, Staff>
    {
        public static void LoadStaffByAgent(int agentId, Action<IEnumerable<Staff>> resultAction)
        {
            LoadStaffByAgent(agentId, resultAction, null);
        }

        public static void LoadStaffByAgent(int agentId, Action<IEnumerable<Staff>> resultAction, Action errorAction)
        {
            // agentId is formatted into the query string, e.g. 5 gives
            // api/staff/StaffByAgent/?agentId=5.
            LoadDataRelative(string.Format("api/staff/StaffByAgent/?agentId={0}", agentId), resultAction, errorAction);
        }
    }
}
