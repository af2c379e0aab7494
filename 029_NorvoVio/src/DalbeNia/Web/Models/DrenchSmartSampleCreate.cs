/*
 * Plain data holder with no logic that carries a drench id and name, a sample count, a lab id and
 * a collection date.
 */
using System;

namespace DalbeNia.Web.Models
{
	public class DrenchSmartSampleCreate
	{
		public int DrenchSmartDrenchId { get; set; }
		public string DrenchName { get; set; }
		public int SampleCount { get; set; }
		public int LabId { get; set; }
		public DateTime DateSampleCollected { get; set; }
	}
}
