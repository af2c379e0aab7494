using System;
using System.Collections.Generic;
using NotificationMessageModule.Data;

namespace NorvoVio.Data
{
    /// <summary>
    /// Loads plain lists of ID numbers; each item comes back as a JSON value.
    /// </summary>
    public class IdNumberLoader : DataLoaderBase<IdNumberLoader, object>
    {
        /// <summary>
        /// IDs of the agents for which the staff member has markup delegations.
        /// </summary>
        public static void LoadAgentIdWithDelegationsForStaffmember(int staffId, Action<IEnumerable<object>> resultAction)
        {
            LoadAgentIdWithDelegationsForStaffmember(staffId, resultAction, null);
        }

        public static void LoadAgentIdWithDelegationsForStaffmember(int staffId, Action<IEnumerable<object>> resultAction, Action errorAction)
        {
            LoadDataRelative(string.Format("api/lookupmaintenance/AgentIdsWithDelegationsForStaff/?staffId={0}", staffId), resultAction, errorAction);
        }
    }
}
