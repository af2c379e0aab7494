using System;
using System.Collections.Generic;
using NorvoVio.Models;
using NotificationMessageModule.Data;

namespace NorvoVio.Data
{
    /// <summary>
    /// Loads the whole agent tree (the same list the agent pickers read from
    /// api/lookupmaintenance/AgentsTree/).
    /// </summary>
    public class AgentTreeLoader : DataLoaderBase<AgentTreeLoader, AgentTree>
    {
        public static void LoadAgentTree(Action<IEnumerable<AgentTree>> resultAction)
        {
            LoadAgentTree(resultAction, null);
        }

        public static void LoadAgentTree(Action<IEnumerable<AgentTree>> resultAction, Action errorAction)
        {
            LoadDataRelative("api/lookupmaintenance/AgentsTree/", resultAction, errorAction);
        }
    }
}
