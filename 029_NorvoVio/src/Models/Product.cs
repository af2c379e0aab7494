/*
 * A validatable product record with its ID and name, feature flags, owning agent, and the integer
 * values SortOrder and MarkupPriority. All members are plain properties with no logic.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Product : BaseValidate
    {
        public int ProductID { get; set; }

        public string ProductName { get; set; }

        public bool CysavelOnly { get; set; }

        public bool IsBSR { get; set; }

        public bool IsDrenchSmart { get; set; }

        public bool IsDayOne { get; set; }

        public bool Active { get; set; }

        public bool IsFECPAK { get; set; }

        public int AgentID { get; set; }

        public int SortOrder { get; set; }

        public int MarkupPriority { get; set; }

        public bool ShowOnClientPortal { get; set; }
    }
}
