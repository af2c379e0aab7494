/*
 * Keeps the local database and the OfflineDataSync web API in step with one LabLiteSyncBase<T>
 * subclass per entity. Each DownloadData override hands a progress label, an API path and a key
 * selector to the inherited DownloadData. Each UploadData override that does work follows the same
 * steps: it selects local rows that are not yet on the server, posts each row as JSON to an Add
 * endpoint, and reads the server id from the reply. It then passes the old and new ids to
 * SharedSyncData.Instance so that dependent rows follow, replaces the local id and saves.
 * Submissions and samples depend on each other through LabId. A sample is uploaded only once its
 * submission has been given a positive LabId.
 */
using System;
using System.Linq;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Extensions;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;

namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
    #region Download

    #region Drench

    /// <summary>
    /// Downloads drenches keyed by Id and pushes drenches created on this device back to the
    /// server.
    /// </summary>
    public class SyncDrenches : LabLiteSyncBase<Drench>
    {
        public override void DownloadData()
        {
            // The label is used for progress text, the path names the API endpoint, and the
            // selector tells the base class which property keys each row.
            DownloadData("Drenches", "/api/OfflineDataSync/Drenches", d => d.Id);
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Drenches");
            using (var c = CreateContext())
            {
                // An Id of -10 or lower marks a row made locally that the server has not assigned
                // an id to yet. The query is deferred, so Count and ToList each run it separately.
                var drenches = ReturnData(c).Where(v => v.Id <= -10);
                var count = drenches.Count();
                var ctr = 1;
                // ToList takes a snapshot before the loop because each row's Id is changed inside
                // it, and that change would take the row out of the filter.
                foreach (var d in drenches.ToList())
                {
                    // ctr is post-incremented, so the first call reports 1. With three drenches
                    // the calls are (3,1), (3,2) and (3,3).
                    RaiseSubStep(count, ctr++);
                    // The server echoes the saved drench back, and only its Id is used from the
                    // reply.
                    var savedDrench = JsonConvert.DeserializeObject<Drench>(WebFactory.ReturnWebClient()
                        .UploadString(WebFactory.BuildUri("/api/OfflineDataSync/AddDrench"), JsonConvert.SerializeObject(d)));
                    // This has to run before d.Id is overwritten, because the old local id is the
                    // key used to find the samples that point at this drench.
                    SharedSyncData.Instance.UpdateSampleDrenchId(d.Id, savedDrench.Id, c);
                    d.Id = savedDrench.Id;
                    // Saving after each item keeps every finished upload's new id in the database.
                    // If a later request throws, the drenches already sent stay saved under their
                    // server ids.
                    c.SaveChanges();
                }
            }
            // Called once after the loop, even when nothing was uploaded.
            RaiseSubStep();
            RaiseMessage("Drenches Uploaded");
        }
    }

    #endregion

    #region Sample Types

    /// <summary>
    /// Download-only: sample types come from the server, and UploadData does nothing.
    /// </summary>
    public class SyncSampleTypes : LabLiteSyncBase<SampleType>
    {
        public override void DownloadData()
        {
            DownloadData("Sample Types", "/api/OfflineDataSync/SampleTypes", d => d.Id);
        }

        public override void UploadData()
        {
        }
    }

    #endregion

    #region Mobs

    /// <summary>
    /// Downloads mobs and uploads mobs created locally, carrying their new ids into dependent
    /// individuals and samples.
    /// </summary>
    public class SyncMobs : LabLiteSyncBase<Mob>
    {
        public override void DownloadData()
        {
            DownloadData("Mobs", "/api/OfflineDataSync/Mobs", d => d.Id);
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Mobs");
            using (var c = CreateContext())
            {
                var mobs = ReturnData(c).Where(v => v.Id <= -10);
                var count = mobs.Count();
                var ctr = 1;
                foreach (var m in mobs.ToList())
                {
                    RaiseSubStep(count, ctr++);
                    // The variable name is reused from the drench code, but it holds the Mob the
                    // server returned.
                    var savedDrench = JsonConvert.DeserializeObject<Mob>(WebFactory.ReturnWebClient()
                        .UploadString(WebFactory.BuildUri("/api/OfflineDataSync/AddMob"), JsonConvert.SerializeObject(m)));
                    // Both reference updates take m.Id while it still holds the local id, so they
                    // must come before the assignment two lines down.
                    SharedSyncData.Instance.UpdateIndividualMobId(m.Id, savedDrench.Id, c);
                    SharedSyncData.Instance.UpdateSampleMobId(m.Id, savedDrench.Id, c);
                    m.Id = savedDrench.Id;
                    c.SaveChanges();
                }
            }
            RaiseSubStep();
            RaiseMessage("Mobs Uploaded");
        }
    }

    #endregion

    #region Individual

    /// <summary>
    /// Downloads individuals and uploads both new and edited ones.
    /// </summary>
    public class SyncIndividuals : LabLiteSyncBase<Individual>
    {
        public override void DownloadData()
        {
            DownloadData("Individuals", "/api/OfflineDataSync/Individuals", d => d.Id);
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Individuals");
            using (var c = CreateContext())
            {
                // Besides local rows (Id <= -10), rows with IsDirty true are sent again. A null
                // IsDirty counts as clean. An edited row that already has a server id can come
                // back with the same id, and the sample update then maps that id to itself.
                var individuals = ReturnData(c).Where(v => v.Id <= -10 || (v.IsDirty != null && v.IsDirty.Value));
                var count = individuals.Count();
                var ctr = 1;
                foreach (var i in individuals.ToList())
                {
                    RaiseSubStep(count, ctr++);
                    var savedIndividual = JsonConvert.DeserializeObject<Individual>(WebFactory.ReturnWebClient()
                        .UploadString(WebFactory.BuildUri("/api/OfflineDataSync/AddIndividual"), JsonConvert.SerializeObject(i)));
                    // Samples are rewritten from the old id to the server id before i.Id changes.
                    SharedSyncData.Instance.UpdateSampleIndividualId(i.Id, savedIndividual.Id, c);
                    i.Id = savedIndividual.Id;
                    // Clearing the flag keeps an edited individual from being sent again on the
                    // next run, unless it is edited again.
                    i.IsDirty = false;
                    c.SaveChanges();
                }
            }
            RaiseSubStep();
            RaiseMessage("Individuals Uploaded");
        }
    }

    #endregion

    #region Sample

    /// <summary>
    /// Upload-only: samples are never downloaded here.
    /// </summary>
    public class SyncSampleFull : LabLiteSyncBase<SampleFull>
    {
        public override void DownloadData()
        {
            // nothing
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Samples");
            using (var c = CreateContext())
            {
                // A sample is picked when all its photos are marked as added, its LabId is
                // positive (its submission already has a server id) and its SampleId is zero or
                // negative (not yet uploaded). For example, a sample with LabId 57 and SampleId -3
                // is sent, while one with LabId -12 waits for its submission.
                var samples = SharedSyncData.Instance.ReturnSamples(c).Where(s => s.AllPhotosAdded && s.LabId > 0 && s.SampleId <= 0);
                var count = samples.Count();
                var ctr = 1;
                foreach (var s in samples.ToList())
                {
                    RaiseSubStep(count, ctr++);
                    // The photo flags are cleared only while the sample is serialized, so the
                    // payload carries false and null. They are restored right after, so the row
                    // saved locally keeps them.
                    var photosAdded = s.AllPhotosAddedTime;
                    s.AllPhotosAdded = false;
                    s.AllPhotosAddedTime = null;
                    var r = WebFactory.ReturnWebClient().UploadString(WebFactory.BuildUri("/api/OfflineDataSync/AddSample"), JsonConvert.SerializeObject(s));
                    s.AllPhotosAdded = true;
                    s.AllPhotosAddedTime = photosAdded;
                    var savedSample = JsonConvert.DeserializeObject<SampleFull>(r);
                    // Captured data, the capture log and captured images are all moved to the
                    // server SampleId using the old id as the key. The image update takes no
                    // context.
                    SharedSyncData.Instance.UpdateCapturedDataSampleId(s.SampleId, savedSample.SampleId, c);
                    SharedSyncData.Instance.UpdateCaptureLogSampleId(s.SampleId, savedSample.SampleId, c);
                    SharedSyncData.Instance.UpdateCapturedImagesSampleId(s.SampleId, savedSample.SampleId);
                    // Once SampleId is the server value, the SampleId <= 0 test leaves this sample
                    // out of later runs.
                    s.SampleId = savedSample.SampleId;
                    c.SaveChanges();
                }
            }
            RaiseSubStep();
            RaiseMessage("Samples Uploaded");
        }
    }

    #endregion
    #region Test Submissions

    /// <summary>
    /// Upload-only: sends test submissions whose samples are all ready.
    /// </summary>
    public class SyncTestSubmissionFull : LabLiteSyncBase<TestSubmissionFull>
    {
        public override void DownloadData()
        {
            // nothing
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Submissions");
            using (var c = CreateContext())
            {
                // These are the LabIds of samples still waiting for photos. A submission is held
                // back while any of its samples is incomplete.
                var labIdsNotComplete = SharedSyncData.Instance.ReturnSamples(c).Where(s => !s.AllPhotosAdded).Select(s => s.LabId);
                // LabId <= 0 marks a submission not yet on the server. The result is materialised
                // because LabId is reassigned inside the loop.
                var submissions = SharedSyncData.Instance.ReturnSubmissions(c).Where(ts => !labIdsNotComplete.Contains(ts.LabId) && ts.LabId <= 0)
                    .ToList();
                var count = submissions.Count();
                var ctr = 1;
                foreach (var ts in submissions)
                {
                    // Submissions with no samples are skipped before progress is reported, so they
                    // do not advance ctr.
                    if (SharedSyncData.Instance.ReturnSamplesForSubmission(c, ts.LabId).Count() <= 0)
                        continue;
                    // A StockClassId of 0 is sent as null.
                    if (ts.StockClassId != null && ts.StockClassId.Value == 0)
                        ts.StockClassId = null;
                    RaiseSubStep(count, ctr++);
                    var savedTs = JsonConvert.DeserializeObject<TestSubmissionFull>(WebFactory.ReturnWebClient()
                        .UploadString(WebFactory.BuildUri("/api/OfflineDataSync/AddSubmission"), JsonConvert.SerializeObject(ts)));
                    // Samples are moved to the server LabId while ts.LabId still holds the local
                    // value. With a positive LabId they then pass the LabId > 0 test in
                    // SyncSampleFull, so this upload has to run before the sample upload.
                    SharedSyncData.Instance.UpdateSampleLabId(ts.LabId, savedTs.LabId, c);
                    ts.LabId = savedTs.LabId;
                    c.SaveChanges();
                }
            }
            RaiseSubStep();
            RaiseMessage("Submissions Uploaded");
        }
    }

    #endregion

    #region Company Products

    /// <summary>
    /// Download-only: company products keyed by Id.
    /// </summary>
    public class SyncCompanyProducts : LabLiteSyncBase<CompanyProduct>
    {
        public override void DownloadData()
        {
            DownloadData("Company Products", "/api/OfflineDataSync/CompanyProducts", d => d.Id);
        }

        public override void UploadData()
        {
            // no
        }
    }

    #endregion

    #region Animal Type Products

    /// <summary>
    /// Download-only: animal type products keyed by Id.
    /// </summary>
    public class SyncAnimalTypeProducts : LabLiteSyncBase<AnimalTypeProduct>
    {
        public override void DownloadData()
        {
            DownloadData("Animal Type Products", "/api/OfflineDataSync/AnimalTypeProducts", d => d.Id);
        }

        public override void UploadData()
        {
            // no
        }
    }

    #endregion

    #region Products

    /// <summary>
    /// Download-only: products keyed by Id.
    /// </summary>
    public class SyncProducts : LabLiteSyncBase<Product>
    {
        public override void DownloadData()
        {
            DownloadData("Products", "/api/OfflineDataSync/Products", d => d.Id);
        }

        public override void UploadData()
        {
            // no
        }
    }

    #endregion

    #region Service Type Animal Types

    /// <summary>
    /// Download-only: links between service types and animal types, keyed by Id.
    /// </summary>
    public class SyncServiceTypeAnimalTypes : LabLiteSyncBase<ServiceTypeAnimalType>
    {
        public override void DownloadData()
        {
            DownloadData("Service Type Animal Types", "/api/OfflineDataSync/ServiceTypeAnimalTypes", d => d.Id);
        }

        public override void UploadData()
        {
            // no
        }
    }
    #endregion

    #region Client Company Link

    /// <summary>
    /// Downloads client-company links and uploads local ones. Only the link's own Id is replaced,
    /// and no other rows are rewritten.
    /// </summary>
    public class SyncClientCompanyLink : LabLiteSyncBase<ClientCompany>
    {
        public override void DownloadData()
        {
            DownloadData("Client Companies", "/api/OfflineDataSync/ClientCompanyLinks", d => d.Id);
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Client Companies");
            using (var c = CreateContext())
            {
                var clientCompanies = ReturnData(c).Where(v => v.Id <= -10);
                var count = clientCompanies.Count();
                var ctr = 1;
                foreach (var cc in clientCompanies.ToList())
                {
                    RaiseSubStep(count, ctr++);
                    var savedCc = JsonConvert.DeserializeObject<ClientCompany>(WebFactory.ReturnWebClient()
                        .UploadString(WebFactory.BuildUri("/api/OfflineDataSync/AddClientCompany"), JsonConvert.SerializeObject(cc)));
                    // Replacing the Id removes the link from the Id <= -10 filter, so it is not
                    // posted again.
                    cc.Id = savedCc.Id;
                    c.SaveChanges();
                }
            }
            RaiseSubStep();
            RaiseMessage("Clients Companies Uploaded");
        }
    }

    #endregion

    #region Company Service Types

    public class SyncCompanyServiceTypes : LabLiteSyncBase<CompanyServiceType>
    {
        public override void DownloadData()
        {
            DownloadData("Company Service Types", "/api/OfflineDataSync/CompanyServiceTypes", d => d.Id);
        }

        public override void UploadData()
        {
            // no
        }
    }

    #endregion

    #region Animal Types

    /// <summary>
    /// Download-only: animal types keyed by Id.
    /// </summary>
    public class SyncAnimalTypes : LabLiteSyncBase<AnimalType>
    {
        public override void DownloadData()
        {
            DownloadData("Animal Types", "/api/OfflineDataSync/AnimalTypes", d => d.Id);
        }

        public override void UploadData()
        {
            // no
        }
    }

    #endregion

    #region Breeds

    /// <summary>
    /// Downloads breeds and uploads local breeds, then moves the submissions that use them to the
    /// server id.
    /// </summary>
    public class SyncBreeds : LabLiteSyncBase<Breed>
    {
        public override void DownloadData()
        {
            DownloadData("Breeds", "/api/OfflineDataSync/Breeds", d => d.Id);
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Breeds");
            using (var c = CreateContext())
            {
                // Only local breeds whose AnimalTypeId is 1 or more are sent. A breed with an
                // animal type of 0 or a negative value stays local until that changes.
                var breeds = ReturnData(c).Where(v => v.Id <= -10 && v.AnimalTypeId >= 1);
                var count = breeds.Count();
                var ctr = 1;
                foreach (var b in breeds.ToList())
                {
                    RaiseSubStep(count, ctr++);
                    var savedBreed = JsonConvert.DeserializeObject<Breed>(WebFactory.ReturnWebClient()
                        .UploadString(WebFactory.BuildUri("/api/OfflineDataSync/AddBreed"), JsonConvert.SerializeObject(b)));
                    // Submissions that point at the old local breed id are rewritten before b.Id
                    // is replaced.
                    SharedSyncData.Instance.UpdateSubmissionBreedId(b.Id, savedBreed.Id, c);
                    b.Id = savedBreed.Id;
                    c.SaveChanges();
                }
            }
            RaiseSubStep();
            RaiseMessage("Breeds Uploaded");
        }
    }

    #endregion

    #region StockClass

    /// <summary>
    /// Download-only: stock classes keyed by Id.
    /// </summary>
    public class SyncStockClasses : LabLiteSyncBase<StockClass>
    {
        public override void DownloadData()
        {
            DownloadData("Stock Classes", "/api/OfflineDataSync/StockClasses", d => d.Id);
        }

        public override void UploadData()
        {
            // no
        }
    }

    #endregion

    #region ServiceType Uploader

    /// <summary>
    /// Download-only: service types keyed by Id.
    /// </summary>
    public class SyncServiceTypes : LabLiteSyncBase<ServiceType>
    {
        public override void DownloadData()
        {
            DownloadData("Service Types", "/api/OfflineDataSync/ServiceTypes", d => d.Id);
        }

        public override void UploadData()
        {
            // no
        }
    }


    #endregion

    #region PropertyLookup

    /// <summary>
    /// Download-only: client properties. The key selector uses PropertyID rather than Id.
    /// </summary>
    public class SyncProperties : LabLiteSyncBase<PropertyLookup>
    {
        public override void DownloadData()
        {
            DownloadData("Client Properties", "/api/OfflineDataSync/ClientProperties", d => d.PropertyID);
        }

        public override void UploadData()
        {
            // no
        }
    }

    #endregion

    #region ClientCompanyRep

    /// <summary>
    /// Downloads client company representatives and uploads local ones. Only each representative's
    /// own Id is updated.
    /// </summary>
    public class SyncClientCompanyReps : LabLiteSyncBase<ClientCompanyRepresentative>
    {
        public override void DownloadData()
        {
            DownloadData("Client Company Representatives", "/api/OfflineDataSync/ClientCompanyReps", d => d.Id);
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Client Reps");
            using (var c = CreateContext())
            {
                var clientCompanyReps = ReturnData(c).Where(v => v.Id <= -10);
                var count = clientCompanyReps.Count();
                var ctr = 1;
                foreach (var cc in clientCompanyReps.ToList())
                {
                    RaiseSubStep(count, ctr++);
                    var savedCcr = JsonConvert.DeserializeObject<ClientCompanyRepresentative>(WebFactory.ReturnWebClient()
                        .UploadString(WebFactory.BuildUri("/api/OfflineDataSync/AddClientCompanyRep"), JsonConvert.SerializeObject(cc)));
                    // With the server id in place, the representative no longer matches Id <= -10
                    // on later runs.
                    cc.Id = savedCcr.Id;
                    c.SaveChanges();
                }
            }
            RaiseSubStep();
            RaiseMessage("Clients Reps Uploaded");
        }
    }

    #endregion

    #region Representative

    /// <summary>
    /// Download-only: representatives keyed by Id.
    /// </summary>
    public class SyncRepresentatives : LabLiteSyncBase<Representative>
    {
        public override void DownloadData()
        {
            DownloadData("Representatives", "/api/OfflineDataSync/Representatives", d => d.Id);
        }

        public override void UploadData()
        {
            // no
        }
    }

    #endregion

    #region Companies

    /// <summary>
    /// Download-only: companies keyed by CompanyId. The type is written with its namespace in full.
    /// </summary>
    public class SyncCompanies : LabLiteSyncBase<Entities.Shared.Company>
    {
        public override void DownloadData()
        {
            DownloadData("Companies", "/api/OfflineDataSync/Companies", d => d.CompanyId);
        }

        public override void UploadData()
        {
            // no
        }
    }

    #endregion

    #region Label

    /// <summary>
    /// Download-only: labels keyed by LabelId.
    /// </summary>
    public class SyncLabels : LabLiteSyncBase<LabelLookup>
    {
        public override void DownloadData()
        {
            DownloadData("Labels", "/api/OfflineDataSync/Labels", d => d.LabelId);
        }

        public override void UploadData()
        {
            // no
        }
    }

    #endregion
    #endregion
}
