/*
 * Exports the report view models' data to .xlsx through their private ExportDataXlsx method, then
 * reads the file back with the Open XML SDK and checks the cells. The tests fill the private
 * _samples and _sampleCounts fields through reflection, which skips the setters' other work; one
 * test goes through the public Samples setter to check the charts. The temp file is deleted in
 * finally, and GC.SuppressFinalize is called on each view model.
 */
using System;
using System.Collections.Generic;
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
            // GetField returns null for a missing name, so a renamed field fails here with a
            // NullReferenceException.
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
            // One particle-type count for sample 31, so the header gets exactly one particle
            // column, "Strongyle".
            SetField(vm, "_sampleCounts", new[]
            {
                new SampleParticleTypeCountResult { SampleID = 31, ParticleTypeID = 2, ParticleTypeFullName = "Strongyle", UsesEPG = true, ParticleCount = 5 }
            });

            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                // Reflection wraps any exception from the export in a TargetInvocationException.
                vm.GetType().GetMethod("ExportDataXlsx", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(vm, new object[] { path });

                using (var doc = SpreadsheetDocument.Open(path, false))
                {
                    var sheet = doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Single();
                    Assert.Equal("General Client Data", sheet.Name.Value);
                    var rows = ((WorksheetPart)doc.WorkbookPart.GetPartById(sheet.Id)).Worksheet.Descendants<Row>()
                        .Select(r => r.Elements<Cell>().Select(c => c.InnerText).ToArray()).ToList();

                    // One header row and one data row for the single sample.
                    Assert.Equal(2, rows.Count);
                    Assert.Equal(new[] { "Strongyle", "EPG", "Comments" }, rows[0].Skip(12));
                    Assert.Equal(new[] { "Hill Farm", "FEC" }, rows[1].Take(2));
                    // Columns from index 9 are sample id 31, lab id 12, "N/A", the Strongyle count
                    // 5 under the header at index 12, EPG 250, then the comment.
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

        // Each row of the workbook the view model exports, as cell reference and text.
        private static List<string[][]> ExportRows(object vm)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                vm.GetType().GetMethod("ExportDataXlsx", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(vm, new object[] { path });
                using (var doc = SpreadsheetDocument.Open(path, false))
                {
                    // The workbook has to hold exactly one worksheet, or Single throws.
                    return doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>()
                        .Select(r => r.Elements<Cell>().Select(c => new[] { c.CellReference.Value, c.InnerText }).ToArray()).ToList();
                }
            }
            finally
            {
                GC.SuppressFinalize(vm);
                File.Delete(path);
            }
        }

        [Fact]
        public void Client_report_workbooks_take_a_mob_sample_without_name_or_comments_and_run_past_column_Z()
        {
            // Column names A to Z, then AA to AZ, 52 in all, enough for the widest row here.
            var letters = Enumerable.Range(0, 26).Select(i => ((char)('A' + i)).ToString()).ToList();
            letters.AddRange(letters.Select(l => "A" + l).ToList());
            // 26 particle types put the EPG and Comments columns past Z; the name cell is at 6 and 4.
            foreach (var job in new[] { System.Tuple.Create((object)new GeneralClientReportViewModel(), 40, 6),
                System.Tuple.Create((object)new IndividualClientReportViewModel(), 38, 4) })
            {
                var samples = new IndividualClientReportViewCollection();
                samples.Add(new IndividualClientReportView
                {
                    ClientName = "Hill Farm", ProductName = "FEC", MobName = "Mob 1", AnimalName = "Sheep", SampleTypeName = "Faecal",
                    SampleID = 31, LabID = 12, EPG = 250, UsesEPG = true
                });
                SetField(job.Item1, "_samples", samples);
                // Each of the 26 types gets count id for sample 31.
                SetField(job.Item1, "_sampleCounts", Enumerable.Range(1, 26).Select(id => new SampleParticleTypeCountResult
                {
                    SampleID = 31, ParticleTypeID = id, ParticleTypeFullName = "Type " + id, UsesEPG = true, ParticleCount = id
                }).ToArray());

                var rows = ExportRows(job.Item1);

                // General: 12 columns before the particle columns, plus 26 and then EPG and
                // Comments, gives 40, from A to AN; individual: 10 + 26 + 2 gives 38, from A to
                // AL.
                Assert.Equal(letters.Take(job.Item2).Select(l => l + "2"), rows[1].Select(c => c[0]));
                Assert.Equal(new[] { "Comments", "" }, new[] { rows[0].Last()[1], rows[1].Last()[1] });
                // The individual name was never set, so its cell is written empty, not left out.
                Assert.Equal("", rows[1][job.Item3][1]);
            }
        }

        [Fact]
        public void General_client_report_counts_each_product_under_its_own_total()
        {
            var vm = new GeneralClientReportViewModel();
            GC.SuppressFinalize(vm);
            var samples = new IndividualClientReportViewCollection();
            foreach (var product in new[] { "TPS", "DrenchSmart", "DrenchSmart", "BSR", "BSR", "BSR" })
            {
                samples.Add(new IndividualClientReportView { ProductName = product });
            }
            SetField(vm, "_samples", samples);

            // The total counts all 6 samples, and each product total counts only its own samples:
            // 1 TPS, 2 DrenchSmart, 3 BSR.
            Assert.Equal(new[] { 6, 1, 2, 3 }, new[] { vm.SearchSamplesCompleted, vm.TPSSearchSamplesCompleted, vm.DSSearchSamplesCompleted, vm.BSRSearchSamplesCompleted });
        }

        [Fact]
        public void Staff_report_workbook_leaves_missing_names_and_comments_empty()
        {
            // The individual staff report's export names a WPF converter, which Mono refuses.
            var vm = new GeneralStaffReportViewModel();
            var samples = new IndividualStaffReportViewCollection();
            samples.Add(new IndividualStaffReportView
            {
                StaffID = 3, Completed = new DateTime(2024, 3, 1, 14, 5, 0), SampleID = 31, AnimalName = "Sheep", ProductName = "FEC", TimeTaken = 90
            });
            SetField(vm, "_samples", samples);

            // Mob, individual, animal, product, time taken, staff and comments.
            Assert.Equal(new[] { "", "", "Sheep", "FEC", "90", "", "" }, ExportRows(vm)[1].Skip(4).Select(c => c[1]));
        }

        [Fact]
        public void Client_report_charts_stay_on_spg_when_a_search_brings_new_samples()
        {
            foreach (var vm in new object[] { new GeneralClientReportViewModel(), new IndividualClientReportViewModel() })
            {
                GC.SuppressFinalize(vm);
                // The toggle is set before the samples arrive, so the charts built by the Samples
                // setter must keep it.
                vm.GetType().GetProperty("EpgSpgToggle").SetValue(vm, true);
                var samples = new IndividualClientReportViewCollection();
                samples.Add(new IndividualClientReportView { MobName = "Mob 1", SampleID = 31, EPG = 250, SPG = 40 });
                vm.GetType().GetProperty("Samples").SetValue(vm, samples);

                var bar = ((List<ClientSearchData>)vm.GetType().GetProperty("GraphValues").GetValue(vm)).Single();
                // The bar shows SPG 40, not EPG 250, with the mob name on the x axis.
                Assert.Equal(new object[] { "Mob 1", 40.0 }, new object[] { bar.XAxis, bar.SampleCount });
            }
        }
    }
}
