/*
 * Uploads locally captured Meldatro records to the server and then deletes them locally;
 * DownloadData does nothing. UploadData first pairs records that have no SampleId, two at a time
 * in KeyId order, with non-temporary submissions not already in use. It then groups records by
 * SampleId and keeps groups of exactly two whose submission is neither temporary nor unfinished.
 * For each group it posts the first record's log, uploads each record's images as well positions 1
 * and 2, marks the sample complete, and removes the submission, statuses, images and records,
 * saving once per sample. Failures are collected per sample and thrown together at the end.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncMeldatroData : SyncBase<MeldatroData>
    {
        public override void DownloadData()
        {

        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Captured Data");

            using (DbContext ctx = CreateContext())
            {
                IList<MeldatroData> totalData = ReturnData(ctx);
                var tempData = totalData.Where(v => !v.SampleId.HasValue).OrderBy(v => v.KeyId).ToList();

                if (tempData.Any())
                {
                    // These are the SampleIds already held by records; submissions with these ids
                    // are skipped so that no sample is paired twice.
                    var existingSamples = totalData.Where(v => v.SampleId.HasValue).Select(v => v.SampleId);
                    //if we have temp data get next Ids and insert them
                    var freeSubmissions = ctx.Set<TestSubmissionSync>().Where(v => !v.IsTemp && !existingSamples.Contains(v.SubmissionSampleId)).OrderBy(v => v.KeyId).ToList();

                    int ind = 0;

                    //there should be 2 meldatro data for a JADA record, so get the next JADA and set the SampleId for the existing records
                    for (int i = 0; i < tempData.Count; i += 2)
                    {
                        // Pairing stops when the free submissions run out. With 5 temp records and
                        // 2 free submissions, i=0 gives submission 0 to records 0 and 1, i=2 gives
                        // submission 1 to records 2 and 3, and at i=4 record 4 keeps no SampleId.
                        if (freeSubmissions.Count >= ind + 1)
                        {
                            TestSubmissionSync t = freeSubmissions[ind];
                            tempData[i].SampleId = t.SubmissionSampleId;

                            // This guards an odd count. With 3 records, at i=2 Count 3 is less
                            // than 4, so only record 2 gets the id.
                            if (tempData.Count >= i + 2)
                            {
                                tempData[i + 1].SampleId = t.SubmissionSampleId;
                            }

                            ind++;
                        }
                    }
                }

                //get tests that have not finished being entered in the database yet.
                var samples = ctx.Set<TestSubmissionSync>().Where(v => v.IsTemp || (v.SampleID == null || v.SampleID <= 0)).Select(v => v.SubmissionSampleId);

                //GroupMeldatro Data by submissionsampleid to match images. IsTemp samples have no WorkOrderTestSample as a valid SampleId didn't exist on the server when they were created
                //those are left in the local database to be updated later.
                var groups = totalData.Where(v => v.SampleId.HasValue && !samples.Contains(v.SampleId.Value)).GroupBy(v => v.SampleId).Where(g => g.Count() == 2);
                // groups is a deferred query that is evaluated again by Count() here and by
                // ToList() below; total counts two records per group.
                int total = groups.Count() * 2;
                int completed = 0;
                RaiseSubStep(total, completed);

                // errors is created only on the first failure, so it stays null when every sample
                // succeeds, which is what the check after the loop tests.
                ExceptionCollection errors = null;

                foreach (var sample in groups.ToList())
                {
                    // Each sample runs in its own try, so one failure is recorded and the loop
                    // moves on to the next sample.
                    try
                    {
                        if (sample.Count() == 2)
                        {
                            var sampleId = sample.Key;

                            int index = 0;
                            int wellPosition = 0;
                            var sampleList = sample.ToList();

                            // Only the first record's status supplies the log file and the device
                            // fields, which are sent once per sample.
                            var log = sampleList.First();
                            if (log != null)
                            {
                                byte[] logBytes = null;
                                if (!string.IsNullOrWhiteSpace(log.Status.LogPath) && File.Exists(log.Status.LogPath))
                                {
                                    // FileShare.ReadWrite lets the log be opened while another
                                    // handle still has it open for writing.
                                    using (var fs = new FileStream(log.Status.LogPath,FileMode.Open,FileAccess.Read,FileShare.ReadWrite))
                                    {
                                        // The cap is 5 × 1024 × 1024 = 5,242,880 bytes. A
                                        // 6,000,000-byte log sends its first 5,242,880 bytes
                                        // followed by the truncation notice.
                                        int max = 5*1024*1024;
                                        if (fs.Length > max)
                                        {
                                            string truncateMsg = string.Format("{0}{0}--------------------------------{0}Log file truncated to {1}B from {2}B", Environment.NewLine,max,fs.Length);
                                            var msgBytes = new UTF8Encoding().GetBytes(truncateMsg);
                                            // The buffer holds the capped log plus the notice; the
                                            // loop below copies notice byte i - max into slot i.
                                            logBytes = new byte[max + msgBytes.Length];
                                            fs.Read(logBytes,0,max);

                                            for (int i = max;i<logBytes.Length;i++)
                                            {
                                                int j = i - max;
                                                logBytes[i] = msgBytes[j];
                                            }
                                        }
                                        else
                                        {
                                            logBytes = new byte[fs.Length];
                                            fs.Read(logBytes,0,(int)fs.Length);
                                        }
                                    }
                                }

                                // When there is no path or no file, the server still receives a
                                // short UTF-8 text in place of the log.
                                if (logBytes == null)
                                {
                                    string msg = "Log not found";
                                    logBytes = new UTF8Encoding().GetBytes(msg);
                                }
                                // index is still 0 here, so the log is always posted with well
                                // position 1.
                                wellPosition = index + 1;
                                var cLog = WebFactory.ReturnWebClient();
                                cLog.Headers["Content-Type"] = "text/plain";
                                // The log bytes form the POST body, and the device status fields
                                // go in the query string.
                                cLog.UploadData(
                                    WebFactory.BuildUri(
                                        "api/Sample/UploadCaptureStatus/?sampleId=" + sampleId + "&wellPosition=" + wellPosition + "&meldatroSerial=" +
                                        log.Status.MeldatroSerial + "&microFirmware=" + log.Status.MicroFirmware + "&softwareVerison=" + log.Status.SoftwareVerison +
                                        "&temperature=" + log.Status.Temperature), "POST", logBytes);
                            }

                            foreach (var v in sampleList)
                            {
                                wellPosition = index + 1;

                                // A uEye camera, or any PCB version other than "2.1", sends one
                                // focus-stacked image per record. A non-uEye camera on PCB "2.1"
                                // sends every entry of Images instead. If FocusStackedImage is
                                // null in the first branch, nothing is uploaded for that record.
                                if (v.Status.IsUEyeCamera() || v.Status.PcbVersion != "2.1")
                                {
                                    if (v.FocusStackedImage != null)
                                    {
                                        // The checksum is sent as localChecksum along with the
                                        // single-request upload.
                                        string checksumSampleImage = ChecksumHelper.CreateChecksum(v.FocusStackedImage.ImageBytes);

                                        string formatCaptureTime = null;
                                        if (v.FocusStackedImage.CaptureTime != null)
                                        {
                                            // The HH format is a 24-hour clock, so 14:05 and 02:05
                                            // give different strings.
                                            formatCaptureTime = v.FocusStackedImage.CaptureTime.Value.ToString("yyyy-MM-dd HH:mm");
                                        }

                                        // Without both dimensions the image goes in one POST; with
                                        // both it is split into parts, and the container request
                                        // below carries width and height.
                                        if (v.FocusStackedImage.Width == null || v.FocusStackedImage.Height == null)
                                        {
                                            var c = WebFactory.ReturnWebClient();
                                            c.Headers["Content-Type"] = "image/jpeg";

                                            bool uploaded = false;

                                            try
                                            {
                                                // The loop makes at most two attempts and stops once
                                                // the server replies true. An exception from either
                                                // attempt ends the loop and is swallowed, which
                                                // leaves uploaded false so the throw below reports
                                                // the failure.
                                                for (int i = 0; i < 2 && !uploaded; i++)
                                                {
                                                    byte[] result = c.UploadData(
                                                        WebFactory.BuildUri(
                                                            "api/sample/UploadMicroIPhoto/?sampleId={0}&wellPosition={1}&illuminationIntensity={2}&cameraStepperPosition={3}&cassetteStepperPosition={4}&localChecksum={5}&clientId={6}&staffId={7}&captureTime={8}",
                                                            v.SampleId,
                                                            wellPosition, v.FocusStackedImage.IlluminationIntensity, v.FocusStackedImage.CameraStepperPosition,
                                                            v.FocusStackedImage.CassetteStepperPosition, checksumSampleImage, v.FocusStackedImage.ClientId, v.FocusStackedImage.StaffId,
                                                            formatCaptureTime), "POST",
                                                        v.FocusStackedImage.ImageBytes);

                                                    // The response body is read as ASCII text and parsed
                                                    // as a JSON boolean.
                                                    uploaded = JsonConvert.DeserializeObject<bool>(System.Text.Encoding.ASCII.GetString(result));
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                //eat exception. Assume this is a failure.
                                            }

                                            if (!uploaded)
                                            {
                                                throw new OfflineSyncException(string.Format("Sample image could not be successfully uploaded. SampleId: {0} WellPosition: {1}", sampleId, wellPosition));
                                            }
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // Parts are 256 × 1024 = 262,144 bytes. A
                                                // 600,000-byte image splits into 262,144, 262,144
                                                // and 75,712 bytes, giving 3 parts.
                                                int blockSize = 256 * 1024;

                                                int length = v.FocusStackedImage.ImageBytes.Length;

                                                List<byte[]> parts = new List<byte[]>();

                                                for (int i = 0; i < length; i += blockSize)
                                                {
                                                    // Only the last part can be shorter than blockSize.
                                                    int size = Math.Min(length - i, blockSize);

                                                    byte[] data = new byte[size];
                                                    for (int j = 0; j < size; j++)
                                                    {
                                                        data[j] = v.FocusStackedImage.ImageBytes[i + j];
                                                    }

                                                    parts.Add(data);
                                                }

                                                int numParts = parts.Count;
                                                //get new Id
                                                string json =
                                                    WebFactory.ReturnWebClient()
                                                        .DownloadStringTaskAsync(
                                                            WebFactory.BuildUri(
                                                                "api/sample/UploadMicroIPhotoCreateContainer/?sampleId={0}&wellPosition={1}&illuminationIntensity={2}&cameraStepperPosition={3}&cassetteStepperPosition={4}&clientId={5}&staffId={6}&captureTime={7}&width={8}&height={9}",
                                                                v.SampleId, wellPosition, v.FocusStackedImage.IlluminationIntensity,
                                                                v.FocusStackedImage.CameraStepperPosition, v.FocusStackedImage.CassetteStepperPosition, v.FocusStackedImage.ClientId, v.FocusStackedImage.StaffId, formatCaptureTime, v.FocusStackedImage.Width, v.FocusStackedImage.Height))
                                                            .Result;

                                                // The container request is awaited synchronously
                                                // through .Result, and its JSON reply is the image
                                                // id that every part and the final combine refer to.
                                                int imgId = JsonConvert.DeserializeObject<int>(json);

                                                var tasks = new List<Task<bool>>();

                                                for (int i = 0; i < numParts; i++)
                                                {
                                                    int part = i;
                                                    // All part uploads start at once and run
                                                    // concurrently, each with its own WebClient and its
                                                    // own retries.
                                                    tasks.Add(UploadPart(blockSize, part, parts[part], imgId, v.SampleId, wellPosition));
                                                }

                                                Task[] result = tasks.ToArray();

                                                // WaitAll throws if any part task faulted, and the
                                                // catch below handles it; otherwise each task's bool
                                                // decides allOk.
                                                Task.WaitAll(result);

                                                bool allOk = true;
                                                foreach (var task in tasks)
                                                {
                                                    if (!task.Result)
                                                    {
                                                        allOk = false;
                                                        break;
                                                    }
                                                }

                                                if (allOk)
                                                {
                                                    // Combine is requested only when every part reported
                                                    // success, and it blocks until the request
                                                    // completes.
                                                    CombineParts(imgId, v.SampleId, wellPosition, numParts).Wait();
                                                }
                                                else
                                                {
                                                    throw new OfflineSyncException(string.Format("Sample image could not be successfully uploaded. SampleId: {0} WellPosition: {1}", sampleId, wellPosition));
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any exception in the chunked path, including the
                                                // one thrown just above, is rethrown wrapped with
                                                // the sample id and well position.
                                                throw new OfflineSyncException(string.Format("Sample image could not be successfully uploaded. SampleId: {0} WellPosition: {1}", sampleId, wellPosition), ex);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The per-image branch runs once for each entry in Images, and
                                    // every pass sends that entry with its checksum.
                                    int count = 0;
                                    foreach (MeldatroImage image in v.Images)
                                    {
                                        var c = WebFactory.ReturnWebClient();
                                        c.Headers["Content-Type"] = "image/jpeg";

                                        string checksumSampleImage = ChecksumHelper.CreateChecksum(image.ImageBytes);
                                        
                                        string formatCaptureTime = null;
                                        if (image.CaptureTime != null)
                                        {
                                            formatCaptureTime = image.CaptureTime.Value.ToString("yyyy-MM-dd HH:mm");
                                        }

                                        bool uploaded = false;

                                        // This uses the same two-attempt rule as the focus-stacked
                                        // upload, but there is no catch here, so a transport error
                                        // propagates to the per-sample catch.
                                        for (int i = 0; i < 2 && !uploaded; i++)
                                        {
                                            byte[] result = c.UploadData(
                                                WebFactory.BuildUri(
                                                    "api/sample/UploadMicroIPhoto/?sampleId={0}&wellPosition={1}&illuminationIntensity={2}&cameraStepperPosition={3}&cassetteStepperPosition={4}&localChecksum={5}&clientId={6}&staffId={7}&captureTime={8}",
                                                    v.SampleId,
                                                    wellPosition, image.IlluminationIntensity, image.CameraStepperPosition,
                                                    image.CassetteStepperPosition, checksumSampleImage, image.ClientId, image.StaffId,
                                                    formatCaptureTime), "POST",
                                                image.ImageBytes);
                                            uploaded = JsonConvert.DeserializeObject<bool>(System.Text.Encoding.ASCII.GetString(result));
                                        }

                                        if (!uploaded)
                                        {
                                            // count is the zero-based position of the failed image
                                            // within Images.
                                            throw new OfflineSyncException(string.Format("Sample image could not be successfully uploaded. SampleId: {0} WellPosition: {1} ImageIndex: {2}", sampleId, wellPosition, count));
                                        }
                                        count++;
                                    }
                                }

                                // Id becomes one more than the largest Id in the data, floored so
                                // the result is at least 1. A maximum of 7 gives 8, and a maximum
                                // of -3 gives 1.
                                v.Id = Math.Max(0, ReturnData(ctx).Max(d => d.Id)) + 1;
                                // The second record of the pair therefore uploads as well position
                                // 2.
                                index++;
                            }

                            //make sure all images get uploaded before marking sample complete
                            WebFactory.ReturnWebClient().UploadString(WebFactory.BuildUri("api/Sample/UploadCompleteV2/?sampleId=" + sampleId), "");

                            //check to make sure sample is in secure and we can mark this as completed
                            WebFactory.ReturnWebClient()
                                .DownloadString(WebFactory.BuildUri("api/Sample/AllPhotosAdded/" + sampleId));

                            // This is reached only after the completion and AllPhotosAdded calls
                            // returned without throwing, so local data is removed only after both
                            // server calls succeeded.
                            var objectsToRemove = ctx.Set<TestSubmissionSync>();

                            var testSubmissions = objectsToRemove.Where(v => v.SampleID == sampleId);
                            if (testSubmissions.Any())
                            {
                                objectsToRemove.RemoveRange(testSubmissions.ToList());
                            }

                            foreach (MeldatroData v in sampleList)
                            {
                                // The status and images are removed before RemoveRecord removes
                                // their parent.
                                ctx.Set<MeldatroStatus>().Remove(v.Status);

                                var db = ctx.Set<MeldatroImage>();

                                if (v.FocusStackedImage != null)
                                {
                                    db.Remove(v.FocusStackedImage);
                                }

                                foreach (MeldatroImage item in v.Images.ToList())
                                {
                                    db.Remove(item);
                                }
                                RemoveRecord(v, ctx); //remove parent last
                            }

                            // There is one SaveChanges per sample, so samples finished earlier
                            // stay deleted even when a later sample fails.
                            ctx.SaveChanges();
                            completed++;
                            RaiseSubStep(total, completed);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (errors == null)
                        {
                            errors = new ExceptionCollection("Exceptions synching MeldatroData");
                        }

                        errors.AddException(ex);
                    }
                }

                if (errors != null)
                {
                    // When this throws, the RaiseSubStep(null, null) call and the final message
                    // below are skipped.
                    throw errors;
                }
            }

            RaiseSubStep(null, null);
            RaiseMessage("Captured Data Uploaded");
        }

        /// <summary>
        /// Adds the record, its status, the optional focus-stacked image and every entry of Images
        /// to their sets in a new context, then saves them all in a single SaveChanges call.
        /// </summary>
        public override void AddRecord(MeldatroData data)
        {
            using (FecpakG2DataSyncContext ctx = Helper.CreateContext())
            {
                ctx.MeldatroData.Add(data);

                if (data.FocusStackedImage != null)
                {
                    ctx.MeldatroImages.Add(data.FocusStackedImage);
                }

                ctx.MeldatroStatuses.Add(data.Status);
                foreach (var item in data.Images)
                {
                    ctx.MeldatroImages.Add(item);
                }
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Uploads one chunk with up to four attempts on a single WebClient, stopping at the first
        /// true reply. Exceptions are not caught here, so they fault the task and Task.WaitAll
        /// surfaces them to the caller.
        /// </summary>
        private async Task<bool> UploadPart(int blockSize, int partNum, byte[] data, int imgId, int? sampleId, int wellPosition)
        {
            var wc = WebFactory.ReturnWebClient();

            string checksum = ChecksumHelper.CreateChecksum(data);

            bool success = false;
            int tryCount = 0;
            while (!success && tryCount < 4)
            {
                var res = await wc.UploadDataTaskAsync(WebFactory.BuildUri("/api/sample/UploadMicroIPhotoPart?imgId={0}&sampleId={1}&wellPosition={2}&blockSize={3}&partNumber={4}&localChecksum={5}", imgId, sampleId, wellPosition, blockSize, partNum, checksum),data);
                // The reply is decoded as UTF-8 and parsed as a JSON boolean.
                success = JsonConvert.DeserializeObject<bool>(new UTF8Encoding().GetString(res));
                tryCount++;
            }
            return success;
        }

        /// <summary>
        /// Asks the server to join numParts chunks stored under imgId. The reply text is discarded,
        /// and the caller blocks on the task with Wait().
        /// </summary>
        private async Task CombineParts(int imgId, int? sampleId, int wellPosition, int numParts)
        {
            await WebFactory.ReturnWebClient().DownloadStringTaskAsync(WebFactory.BuildUri("/api/sample/CombineMicroIPhotoParts?imgId={0}&sampleId={1}&wellposition={2}&numParts={3}", imgId, sampleId, wellPosition, numParts));
        }
    }
}
