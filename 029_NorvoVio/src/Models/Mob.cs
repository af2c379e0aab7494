/*
 * A validatable mob record tied to an agent and, optionally, to a client and a SILID, with active
 * and product flags. IndividualOnly is a nullable bool, so it can be true, false or unset.
 */
using System;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Mob : BaseValidate
    {
        public int MobID { get; set; }

        public string MobName { get; set; }

        public Nullable<int> ClientID { get; set; }

        public bool Active { get; set; }

        public int AgentID { get; set; }

        public Nullable<int> SILID { get; set; }

        public bool IsDrenchSmart { get; set; }

        public bool IsBSR { get; set; }

        /// <summary>
        /// Is this Mob an Individual?
        /// </summary>
        public Nullable<bool> IndividualOnly { get; set; }
    }
}
