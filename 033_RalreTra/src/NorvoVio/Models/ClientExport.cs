/*
 * Two plain data carriers with no behaviour: one holds a client's contact and property details as
 * strings, and the other pairs changed override records with the ids of deleted records.
 */
using FecpakG2DataSync.Entities;
using System.Collections.Generic;

namespace NorvoVio.Models
{
    public class ClientExport
    {
		public string Firstname { get; set; }
		public string Lastname { get; set; }
		public string ClientPhone { get; set; }
		public string ClientFax { get; set; }
		public string ClientEmail { get; set; }
		public string ClientAddress { get; set; }
		public string PropertyName { get; set; }
		public string FarmLocation { get; set; }
		public string Country { get; set; }
		public string ClientComments { get; set; }
		public string ClientUsername { get; set; }
	}

	/// <summary>
	/// Records and DeletedRecordIds are separate collections, and neither is initialised here, so
	/// each stays null until a caller assigns it.
	/// </summary>
	public class MicroIOverrideChange
	{
		public IEnumerable<MicroIOverrideParameter> Records { get; set; }
		public IEnumerable<int> DeletedRecordIds { get; set; }

	}
}
