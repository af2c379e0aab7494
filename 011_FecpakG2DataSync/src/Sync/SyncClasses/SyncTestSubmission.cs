/*
 * Uploads local test submissions and writes the server's sample and edit-test ids back into the
 * local database. UploadData filters for non-temporary submissions that have a sample id of -10 or
 * below or are dirty, pass ClientSyncData validation, and have exactly two captured data rows.
 * Each one is posted to the submission endpoint. A returned sample id replaces the local id in the
 * captured data and in the submission, and changes are saved after every item. Download does
 * nothing.
 */
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;
using System;
using System.Data.Entity;
using System.Linq;
using System.Net;
using DalbeNia.Web.Models;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncTestSubmission : SyncBase<TestSubmissionSync>
    {
        public override void DownloadData()
        {
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Test Submissions");
            using (var db = CreateContext())
            {
                var items = ReturnData(db);
                // Loaded once and used by the count check below, e.g. a submission with sample id
                // -12 qualifies only if -12 appears exactly twice here.
                var capturedSampleIds = db.Set<MeldatroData>().Select(v => v.SampleId).ToList();
                var submissionsToUpload = items.Where(v => !v.IsTemp && (v.SubmissionSampleId <= -10 || v.IsDirty) && ClientSyncData.ValidateTestSubmission(v) && capturedSampleIds.Count(c => c == v.SubmissionSampleId) == 2).ToList();

                int total = submissionsToUpload.Count;
                int done = 0;

                // Reported before the loop so progress starts at 0 of total.
                RaiseSubStep(total, done);

                foreach (var testSub in submissionsToUpload)
                {
                    // A submission flagged individual but with no individual id is sent as
                    // non-individual.
                    if (testSub.IndividualID == null && testSub.IsIndividual) testSub.IsIndividual = false;
                    // A paddock id of zero is sent as null.
                    if (testSub.PaddockID != null && (testSub.PaddockID == 0)) testSub.PaddockID = null;
                    var webClient = WebFactory.ReturnWebClient();
                    string result = null;
                    try
                    {
                        result = webClient.UploadString(WebFactory.BuildUri("/api/Submission/AddSubmission"), "POST", JsonConvert.SerializeObject(testSub));
                    } catch (WebException ex)
                    {
                        // A 405 response skips this submission without changing or saving it, so
                        // it can qualify again on the next run.
                        if (((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.MethodNotAllowed) continue;
                    }
                    
                    var sampleResp = JsonConvert.DeserializeObject<MessageModel<TestSubmissionSync>>(result);
                    if (sampleResp.Data.SampleID != null)
                    {
                        // Captured data is repointed while the old local id is still available as
                        // the lookup key.
                        ClientSyncData.Instance.UpdateCapturedDataSampleId(testSub.SubmissionSampleId, sampleResp.Data.SampleID.Value, db);
                        testSub.SubmissionSampleId = sampleResp.Data.SampleID.Value;
                    }
                    testSub.SampleID = sampleResp.Data.SampleID;
                    testSub.EditTestId = sampleResp.Data.EditTestId;
                    // Clearing IsDirty drops it from the next run's filter unless its sample id is
                    // still -10 or below.
                    testSub.IsDirty = false;

                    done++;
                    RaiseSubStep(total, done);
                    // Saved per item, so earlier uploads persist if a later one fails.
                    db.SaveChanges();
                }
            }

            RaiseSubStep(null, null);
            RaiseMessage("Test Submissions Uploaded");
        }
    }
}
