/*
 * A validatable flat row that combines a sample's lab ID, rejection flag and completion date with
 * the client's name and email and the agent's ID and name. Date_Completed is not nullable.
 */
using System;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class SampleData : BaseValidate
    {
        public int SampleID { get; set; }

        public int LabID { get; set; }

        public int ClientID { get; set; }

        public bool Rejected { get; set; }

        public DateTime Date_Completed { get; set; }

        public int AgentID { get; set; }

        public string Firstname { get; set; }

        public string Lastname { get; set; }

        public string ClientEmail { get; set; }

        public string Name { get; set; }

        public string AgentName { get; set; }
    }
}
