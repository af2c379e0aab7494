/*
 * Plain data holder with no logic for a sample's audit state: ids, last audit staff and start
 * time, auditor name and an audited flag.
 */
using System;

namespace DalbeNia.Web.Models
{
	public class SampleAuditDetailShared // test submission sample
	{
		public int SampleId { get; set; }
		public int AgentId { get; set; }

		/// <summary>
		/// Both last-audit fields are nullable, so they can be empty.
		/// </summary>
		public int? LastAuditStaffId { get; set; }
		public DateTime? LastAuditStarted { get; set; }
		public string AuditedBy { get; set; } // staff name

		public bool Audited {get;set;}
	}
}
