using System.Collections.ObjectModel;
using System.Linq;
using DalbeNia.Web.Models;
using NorvoVio.Helpers;
using Xunit;

namespace Enterprise.Tests.Part029
{
    // Label printing for a test submission: the sample labels carry "@S" + sample id and the
    // submission label "@L" + lab id, the two forms the barcode box reads.
    public class LabelTests
    {
        private static ObservableCollection<SampleLabelData> Labels()
        {
            return new ObservableCollection<SampleLabelData>
            {
                new SampleLabelData { LabId = 120, SampleId = 7, ClientName = "Hill Farm", AnimalName = "Sheep", SampleName = "Mob 1" },
                new SampleLabelData { LabId = 120, SampleId = 8, ClientName = "Hill Farm", AnimalName = "Sheep" }
            };
        }

        [Fact]
        public void Sample_labels_follow_one_submission_label_per_lab_id()
        {
            var pages = new PrintHandler(Labels(), true, true).ProcessPages();

            Assert.Equal(new[] { "120", "120", "120" }, pages.Select(p => p.LabId));
            Assert.Equal(new[] { null, "7", "8" }, pages.Select(p => p.SampleId));
            Assert.Equal("Sheep Mob 1", pages[1].Text);

            Assert.Equal(2, new PrintHandler(Labels(), true, false).ProcessPages().Count);
            Assert.Single(new TSLabelPrintHandler(Labels(), true).ProcessPages());
        }
    }
}
