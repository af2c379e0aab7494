/*
 * Plain data holder for label printing values: lab and sample ids, client and animal names, flags,
 * two optional dates, a group name and a count.
 */
using System;

namespace DalbeNia.Web.Models
{
	public class DSSampleLabelData
	{
		public int LabId { get; set; }
		public int DrenchSmartSampleID { get; set; }
		public string ClientName { get; set; }
		public string AnimalName { get; set; }
		public bool isLarvalCulture { get; set; }
		public bool IsDayOne { get; set; }
		/// <summary>
		/// Both dates are nullable, so a label may carry neither.
		/// </summary>
		public DateTime? PutUpDate { get; set; }
		public DateTime? TakeDownDate { get; set; }
		public string DrenchGroupName { get; set; }
		public int SampleCount { get; set; }
		public bool IsD1BarcodeLabel { get; set; }

	}
}
