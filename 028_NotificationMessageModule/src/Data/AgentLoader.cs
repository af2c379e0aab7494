/*
 * Serves the agent tree used by the notification message screens. LoadNotificationMessageAgents
 * puts the flag into the query string; with true it becomes "includeClientNotifications=True". The
 * shared base either fetches and deserializes the agents or, in design mode, returns the override
 * below: one expanded "Agent 1" node with a single child "Agent 2".
 */
using System;
using System.Collections.Generic;
using NorvoVio.Models;

namespace NotificationMessageModule.Data
{
    public class AgentLoader : DataLoaderBase<AgentLoader, AgentTree>
    {
        /// <summary>
        /// Builds a two-level tree with the root expanded, so a designer shows the parent and its
        /// child rather than only a collapsed root.
        /// </summary>
        protected override IEnumerable<AgentTree> MockCollectionData()
        {
            List<AgentTree> data = new List<AgentTree>();
            AgentTree agentTree = new AgentTree { AgentID = 1, Name = "Agent 1" };
            agentTree.Children.Add(new AgentTree { AgentID = 2, Name = "Agent 2" });
            agentTree.IsExpanded = true;
            data.Add(agentTree);

            return data;
        }

        protected override AgentTree MockItemData()
        {
            return new AgentTree { AgentID = 1, Name = "Agent 1" };
        }

        public static void LoadNotificationMessageAgents(bool includeClientNotifications, Action<IEnumerable<AgentTree>> resultAction)
        {
            LoadNotificationMessageAgents(includeClientNotifications, resultAction, null);
        }

        public static void LoadNotificationMessageAgents(bool includeClientNotifications, Action<IEnumerable<AgentTree>> resultAction, Action errorAction)
        {
            LoadDataRelative(string.Format("api/NotificationMessage/NotificationMessageAgents/?includeClientNotifications={0}", includeClientNotifications), resultAction, errorAction);
        }
    }
}
