/*
 * Bundles report rows with a sequence of SampleParticleTypeCountResult counts. Both are plain
 * settable properties.
 */
using System.Collections.Generic;
using DalbeNia.Web.Models;

namespace NorvoVio.Models
{
    public class ClientReportSampleCountResult
    {
        public IndividualClientReportViewCollection ReportData { get; set; }
        public IEnumerable<SampleParticleTypeCountResult> Counts {get;set;}
    }
}
