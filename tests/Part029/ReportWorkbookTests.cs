using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DalbeNia.Web.Models;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using Xunit;

namespace Enterprise.Tests.Part029
{
    public class ReportWorkbookTests
    {
        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        [Fact]
        public void General_client_report_is_written_as_a_workbook_with_a_header_and_a_row_per_sample()
        {
            var vm = new GeneralClientReportViewModel();
            var samples = new IndividualClientReportViewCollection();
            samples.Add(new IndividualClientReportView
            {
                ClientName = "Hill Farm", ProductName = "FEC", Recieved = new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc),
                MobName = "Mob 1", IndividualName = "", AnimalName = "Sheep", SampleTypeName = "Faecal",
                SampleID = 31, LabID = 12, EPG = 250, Comments = "ok"
            });
            // Set below the setter, which would also rebuild the screen's graphs.
            SetField(vm, "_samples", samples);
            SetField(vm, "_sampleCounts", new[]
            {
                new SampleParticleTypeCountResult { SampleID = 31, ParticleTypeID = 2, ParticleTypeFullName = "Strongyle", UsesEPG = true, ParticleCount = 5 }
            });

            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                vm.GetType().GetMethod("ExportDataXlsx", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(vm, new object[] { path });

                using (var doc = SpreadsheetDocument.Open(path, false))
                {
                    var sheet = doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Single();
                    Assert.Equal("General Client Data", sheet.Name.Value);
                    var rows = ((WorksheetPart)doc.WorkbookPart.GetPartById(sheet.Id)).Worksheet.Descendants<Row>()
                        .Select(r => r.Elements<Cell>().Select(c => c.InnerText).ToArray()).ToList();

                    Assert.Equal(2, rows.Count);
                    Assert.Equal(new[] { "Strongyle", "EPG", "Comments" }, rows[0].Skip(12));
                    Assert.Equal(new[] { "Hill Farm", "FEC" }, rows[1].Take(2));
                    Assert.Equal(new[] { "31", "12", "N/A", "5", "250", "ok" }, rows[1].Skip(9));
                }
            }
            finally
            {
                // Disposing releases the WPF command hooks, which Mono does not have.
                GC.SuppressFinalize(vm);
                File.Delete(path);
            }
        }
    }
}
