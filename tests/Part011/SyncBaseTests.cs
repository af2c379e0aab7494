/*
 * Tests two sync classes against per-test routes on LabApiStandIn. The first is the drench lookup
 * table, which uploads rows made offline, takes the server's ids for them and then mirrors the
 * server by id. The second is the capture log upload, which keeps a log the server refused. Each
 * test builds a Part011Env in a using block, so the web API address and the local store folder are
 * fresh for that test and put back afterwards. The collection disables parallel runs because both
 * live in process-wide state.
 */
using System.Collections.Generic;
using System.Linq;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Sync;
using FecpakG2DataSync.Sync.SyncClasses;
using Newtonsoft.Json;
using Xunit;
using DrenchLookup = FecpakG2DataSync.Entities.DrenchLookup;

namespace Enterprise.Tests.Part011
{
    [Collection("Part011")]
    public class SyncBaseTests
    {
        /// <summary>
        /// Rows are sorted by id so that comparisons don't depend on store order, and each row
        /// becomes "id:name", for example "7:Seven".
        /// </summary>
        private static string[] Rows(SyncDrenchLookup sync)
        {
            return sync.ReturnData().OrderBy(d => d.DrenchId).Select(d => d.DrenchId + ":" + d.DrenchName).ToArray();
        }

        [Fact]
        public void DrenchTableSync_UploadsLocalRowsWithServerIds_ThenMirrorsServerByKey()
        {
            using (var env = new Part011Env())
            {
                var server = new List<DrenchLookup> { new DrenchLookup { DrenchId = 5, DrenchName = "Five new" }, new DrenchLookup { DrenchId = 7, DrenchName = "Seven" } };
                env.Api.On("GET /api/ClientDataSync/Drench", r => new LabApiStandIn.Answer { Body = JsonConvert.SerializeObject(server) });
                // The route gives the posted row id 100 and adds it to the server list, so the
                // next GET returns it with the id the server assigned.
                env.Api.On("POST /api/ClientDataSync/AddDrench", r =>
                {
                    var added = JsonConvert.DeserializeObject<DrenchLookup>(r.Body);
                    added.DrenchId = 100;
                    server.Add(added);
                    return new LabApiStandIn.Answer { Body = JsonConvert.SerializeObject(added) };
                });

                var sync = new SyncDrenchLookup();
                // Ids 5 and 6 stand for rows from an earlier sync. The row added through
                // ClientSyncData has no id yet, and the submission below refers to it as -11, so
                // the upload has to rewrite that reference as well.
                sync.AddRecord(new DrenchLookup { DrenchId = 5, DrenchName = "Five old" });
                sync.AddRecord(new DrenchLookup { DrenchId = 6, DrenchName = "Six" });
                ClientSyncData.Instance.AddDrench(new DrenchLookup { DrenchName = "Made offline" });
                new SyncTestSubmission().AddRecord(new TestSubmissionSync { SubmissionSampleId = -20, DrenchID = -11, AnimalTypeID = 1 });
                Assert.Equal(-11, sync.ReturnNewData().Single().DrenchId);
                var checksumBefore = sync.GenerateChecksum();

                // A download keeps rows made offline that the server does not know yet.
                sync.DownloadData();
                // Server row 5 replaces the local name, 6 goes because the server lacks it, 7
                // arrives, and the negative-id row stays.
                Assert.Equal(new[] { "-11:Made offline", "5:Five new", "7:Seven" }, Rows(sync));

                sync.UploadData();
                sync.DownloadData();

                // After the upload, the row that was -11 comes back as 100. The POST carried its
                // name, the submission now points at 100, no new rows are left, and the checksum
                // has changed.
                Assert.Equal(new[] { "5:Five new", "7:Seven", "100:Made offline" }, Rows(sync));
                Assert.Equal("Made offline", JsonConvert.DeserializeObject<DrenchLookup>(env.Api.RequestsTo("/api/ClientDataSync/AddDrench").Single().Body).DrenchName);
                Assert.Equal(100, ClientSyncData.Instance.ReturnTestSubmission(-20).DrenchID);
                Assert.Empty(sync.ReturnNewData());
                Assert.NotEqual(checksumBefore, sync.GenerateChecksum());
            }
        }

        [Fact]
        public void CaptureLogUpload_KeepsALogTheServerRefused_UntilALaterSyncSendsIt()
        {
            using (var env = new Part011Env())
            {
                var refuse = true;
                // Only sample 41 gets a 500, and only while refuse is true; every other request
                // gets 200.
                env.Api.On("POST /api/ICD/LogICDCaptureLog", r => new LabApiStandIn.Answer { Status = refuse && r.Query("sampleId") == "41" ? 500 : 200 });
                ClientSyncData.Instance.AddCaptureLog(new MeldatroLog { SampleId = 41, LogData = new byte[] { 1, 2 } });
                ClientSyncData.Instance.AddCaptureLog(new MeldatroLog { SampleId = 42, LogData = new byte[] { 3 } });
                var sync = new SyncMeldatroLog();

                sync.UploadData();
                // Sample 42 was accepted and removed from the store, while the refused 41 stays.
                Assert.Equal(new[] { 41 }, sync.ReturnData().Select(l => l.SampleId).ToArray());

                refuse = false;
                sync.UploadData();
                Assert.Empty(sync.ReturnData());
                // Sample 41 was posted twice: once in the refused try and once in the try that
                // went through.
                Assert.Equal(2, env.Api.RequestsTo("/api/ICD/LogICDCaptureLog").Count(r => r.Query("sampleId") == "41"));
            }
        }
    }
}
