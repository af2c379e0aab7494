using System;
using System.Collections.Generic;
using NorvoVio.Models;
using NotificationMessageModule.Data;

namespace NorvoVio.Data
{
    /// <summary>
    /// Loads and saves the markup delegations (products) of one staff member for one agent.
    /// </summary>
    public class StaffMarkupDelegationLoader : DataLoaderBase<StaffMarkupDelegationLoader, StaffMarkupDelegation>
    {
        public static void LoadDelegationsForStaffAgent(int staffId, int agentId, Action<IEnumerable<StaffMarkupDelegation>> resultAction)
        {
            LoadDelegationsForStaffAgent(staffId, agentId, resultAction, null);
        }

        public static void LoadDelegationsForStaffAgent(int staffId, int agentId, Action<IEnumerable<StaffMarkupDelegation>> resultAction, Action errorAction)
        {
            LoadDataRelative(string.Format("api/lookupmaintenance/StaffMarkupDelegations/?staffId={0}&agentId={1}", staffId, agentId), resultAction, errorAction);
        }

        /// <summary>
        /// Replaces the staff member's delegations for the agent with the given list; the server
        /// answers with the list as saved.
        /// </summary>
        public static void SaveDelegationsForStaffAgent(List<StaffMarkupDelegation> delegations, int staffId, int agentId, Action<List<StaffMarkupDelegation>> resultAction)
        {
            SaveDelegationsForStaffAgent(delegations, staffId, agentId, resultAction, null);
        }

        public static void SaveDelegationsForStaffAgent(List<StaffMarkupDelegation> delegations, int staffId, int agentId, Action<List<StaffMarkupDelegation>> resultAction, Action errorAction)
        {
            UploadDataRelative<List<StaffMarkupDelegation>, List<StaffMarkupDelegation>>(string.Format("api/lookupmaintenance/SaveStaffMarkupDelegations/?staffId={0}&agentId={1}", staffId, agentId), delegations, resultAction, errorAction);
        }
    }
}
