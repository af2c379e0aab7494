/*
 * Plain settable-property holder that pairs lab, SIL, mob and individual ids and names with a
 * collection date; it has no logic.
 */
using System;

namespace DalbeNia.Web.Models
{
	public class BSRSampleCreate
	{
		public int LabId { get; set; }
		public string SILNumber { get; set; }
		/// <summary>
		/// Nullable, unlike the other ids here, so a sample may carry no SILID.
		/// </summary>
		public int? SILID { get; set; }
		public int MobId { get; set; }
		public string MobName {get;set; }
		public int IndividualId { get; set; }
		public string IndividualName { get; set; }
		public DateTime DateSampleCollected { get; set; }
	}
}
