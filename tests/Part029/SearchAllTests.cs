using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using Xunit;

namespace Enterprise.Tests.Part029
{
    // The main window's search box hands its text to the search-all screen: one call finds the ids
    // per result type, then picking a type's tab loads those records as lab models.
    [Collection("WebFactory.UrlBase")]
    public class SearchAllTests : IDisposable
    {
        private readonly LabApiStandIn api = new LabApiStandIn();
        private readonly object vm;

        public SearchAllTests()
        {
            FecpakG2DataSync.Helpers.WebFactory.UrlBase = api.UrlBase;
            var type = typeof(GeneralClientReportViewModel).Assembly.GetType("NorvoVio.ViewModels.SearchAllViewModel");
            vm = Activator.CreateInstance(type, true);
        }

        public void Dispose()
        {
            // Disposing releases the WPF command hooks, which Mono does not have.
            GC.SuppressFinalize(vm);
            api.Dispose();
        }

        private object Get(string name)
        {
            return vm.GetType().GetProperty(name).GetValue(vm, null);
        }

        private void Set(string name, object value)
        {
            vm.GetType().GetProperty(name).SetValue(vm, value, null);
        }

        private void WaitFor(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "the search screen did not get its answer");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void Search_text_finds_a_submission_and_a_sample_and_loads_them_per_tab()
        {
            api.On("api/lookup/supersearch", r => "{\"TestSubmission\":[120],\"Sample\":[77]}");
            api.On("api/lookup/SearchByTypeAndId", r => r.PathAndQuery.Contains("type=Sample")
                ? "[{\"SampleID\":77,\"LabID\":120}]"
                : "[{\"LabID\":120,\"ClientID\":5,\"TestComments\":\"first\\nsecond\"}]");

            Set("SearchString", "@L120");
            // The reply is applied on a pool thread here (on the UI thread in the program), so a
            // tab is picked only once the whole reply is in and the screen asks for one.
            WaitFor(() => Get("AllResultIds") != null && Equals(Get("Message"), "Select Result Type to Search"));
            Assert.Contains("searchString=@L120", Uri.UnescapeDataString(api.Next().PathAndQuery));

            Set("SelectedTabName", "TestSubmission");
            WaitFor(() => Get("SelectedRecord") != null);
            Assert.Contains("type=TestSubmission&Ids=[120]", Uri.UnescapeDataString(api.Next().PathAndQuery));
            var submission = Assert.IsType<TestSubmission>(Get("SelectedRecord"));
            Assert.Equal(120, submission.LabID);
            Assert.Equal(5, submission.ClientID);
            Assert.Equal("first | second", submission.TestComments);

            Set("SelectedTabName", "Sample");
            WaitFor(() => Get("SelectedRecord") is Sample);
            Assert.Equal(77, ((Sample)Get("SelectedRecord")).SampleID);
            Assert.Single(((Dictionary<string, List<object>>)Get("TabResults"))["Sample"]);
        }

        [Fact]
        public void Next_before_any_results_or_tab_is_refused()
        {
            var canGoNext = vm.GetType().GetMethod("NextCommandCanExecute", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.False((bool)canGoNext.Invoke(vm, null));
        }
    }
}
