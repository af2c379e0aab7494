/*
 * The same fields as ServiceType, except that ServiceTypeID is nullable and there is no validation
 * base.
 */
using System;

namespace NorvoVio.Models
{
    public class ServiceTypeLookup
    {
        public Nullable<int> ServiceTypeID { get; set; }

        public string ServiceName { get; set; }

        public bool Active { get; set; }

        public int AgentID { get; set; }

        public bool ClientPortalServiceType { get; set; }
    }
}
