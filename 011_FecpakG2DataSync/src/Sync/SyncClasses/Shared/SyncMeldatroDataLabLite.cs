/*
 * Uploads captured well data to the web API one sample at a time, then deletes what was sent from
 * the local database. UploadData first pairs rows that have no sample id with unused samples. It
 * then groups rows by sample, and for each group of two or more rows it sends the first row's log,
 * the images of the last two rows and a completion call. Only after that does it remove the
 * group's rows, statuses and images and save. Large focus-stacked images go up in 256 KiB pieces
 * through UploadPart and CombineParts, and failures in one sample are collected and thrown
 * together after every group has been tried.
 */
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;


namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
    public class SyncMeldatroDataLabLite : LabLiteSyncBase<MeldatroData>
    {
        #region Download Data

        /// <summary>
        /// Nothing is downloaded for this type; it only flows from the local store up to the
        /// server.
        /// </summary>
        public override void DownloadData()
        {
            
        }

        #endregion


        #region Upload Data

        /// <summary>
        /// Progress is reported through RaiseSubStep once per finished sample group, and the
        /// sub-step is cleared at the end only if no exception escapes.
        /// </summary>
        public override void UploadData()
        {
            RaiseMessage("Uploading Captured Data");

            using (var context = CreateContext())
            {
                // Every local row is loaded once here; the later assignment, grouping and removal
                // all work on this same set of tracked entities.
                var dataList = ReturnData(context);

                //Assign any meldatrodatas that dont have the sample id yet (these come from offline device who dont know the sample ids)
                var noSampleData =
                    dataList.Where(v => !v.SampleId.HasValue)
                        .OrderBy(v => v.KeyId)
                        .ToList();

                if (noSampleData.Any())
                {
                    // Sample ids already taken by other rows are excluded, so a row without an id
                    // is never paired with a sample that already has data.
                    var usedSampleIds = dataList.Where(v => v.SampleId.HasValue).Select(v => v.SampleId).ToList();
                    // Only samples whose photos are all added and that have no rows yet are
                    // candidates, taken in KeyId order so the oldest free sample is used first.
                    var missingSamples = SharedSyncData.Instance.ReturnSamples(context).Where(v => v.AllPhotosAdded && !usedSampleIds.Contains(v.SampleId))
                        .OrderBy(v => v.KeyId)
                        .ToList();

                    var currentSample = 0;
                    // Rows are consumed two at a time, one sample per pair. For example, five rows
                    // and two free samples give rows 0 and 1 sample A, rows 2 and 3 sample B, and
                    // row 4 stays without an id until a later run.
                    for (var i = 0; i < noSampleData.Count; i += 2)
                    {
                        // When the free samples run out, the remaining rows are left unassigned
                        // rather than reusing a sample.
                        if (missingSamples.Count >= currentSample + 1)
                        {
                            var freeSample = missingSamples[currentSample];

                            noSampleData[i].SampleId = freeSample.SampleId;

                            // With an odd row count the last row takes a sample alone. For
                            // example, with three rows, i is 2 and i + 2 is 4, which exceeds 3, so
                            // only row 2 gets the sample.
                            if (noSampleData.Count >= i + 2)
                            {
                                noSampleData[i + 1].SampleId = freeSample.SampleId;
                            }

                            currentSample++;
                        }
                    }
                }


                // Samples still waiting for photos, or with an id of zero or below, are held back,
                // and their rows stay local for a later run.
                var heldBackSampleIds = SharedSyncData.Instance.ReturnSamples(context).Where(v => !v.AllPhotosAdded || v.SampleId <= 0).Select(v => v.SampleId);
                // A sample is uploaded only once it has at least two rows, one per well; groups
                // keep KeyId order inside.
                var sampleGroups = dataList
                    .Where(v => v.SampleId.HasValue && !heldBackSampleIds.Contains(v.SampleId.Value))
                    .OrderBy(v => v.KeyId)
                        .GroupBy(v => v.SampleId)
                        .Where(g => g.Count() >= 2);

                // The progress total is set to twice the number of qualifying groups.
                var numSamples = sampleGroups.Count()*2;
                int curSample = 0;

                RaiseSubStep(numSamples, curSample);

                // Stays null until the first failure, so a run with no errors throws nothing.
                ExceptionCollection ex = null;

                // ToList fixes the set of groups before the loop starts removing records from the
                // context.
                foreach (IGrouping<int?, MeldatroData> sampleGroup in sampleGroups.ToList())
                {
                    try
                    {
                        if (sampleGroup.Count() < 2)
                            continue;

                        var sampleId = sampleGroup.Key;
                        var wellCount = 0;
                        var group = sampleGroup.ToList();

                        // Only the two newest rows by KeyId are uploaded, back in ascending order.
                        // For example, KeyIds 3, 7 and 9 give 9 and 7, which are then ordered as 7
                        // and 9.
                        var dataRows = group.OrderByDescending(v => v.KeyId).Take(2).ToList().OrderBy(v => v.KeyId).ToList();
                        var firstRow = dataRows.First();

                        //Do Logs 1st
                        #region Do Logs

                        if (firstRow != null)
                        {
                            // The log sent with the sample comes from the file path in the first
                            // row's status. If that path is blank or the file does not exist, a
                            // short placeholder text is sent instead.
                            byte[] logBytes = null;
                            if (!string.IsNullOrWhiteSpace(firstRow.Status.LogPath) && File.Exists(firstRow.Status.LogPath))
                            {
                                // FileShare.ReadWrite lets the log be read even while another
                                // writer still has it open.
                                using (var fs = new FileStream(firstRow.Status.LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                {
                                    // The cap is 5 × 1024 × 1024 = 5,242,880 bytes.
                                    var logLength = 5*1024*1024;
                                    if (fs.Length > logLength)
                                    {
                                        var truncateStatement = string.Format("{0}{0}--------------------------------{0}Log file truncated to {1}B from {2}B",
                                            Environment.NewLine, logLength, fs.Length);
                                        var truncateBytes = new UTF8Encoding().GetBytes(truncateStatement);
                                        // The buffer holds the first 5 MiB followed by a UTF-8
                                        // notice that gives the cap and the original file length.
                                        logBytes = new byte[logLength + truncateBytes.Length];
                                        fs.Read(logBytes, 0, logLength);
                                        // Copies the notice into the tail of the buffer, right
                                        // after the kept log bytes.
                                        for (int i = logLength; i < logBytes.Length; i++)
                                        {
                                            var pos = i - logLength;
                                            logBytes[i] = truncateBytes[pos];
                                        }
                                    }
                                    else
                                    {
                                        logBytes = new byte[fs.Length];
                                        fs.Read(logBytes, 0, (int)fs.Length);
                                    }
                                }
                            }

                            if (logBytes == null)
                            {
                                var logStr = "Log not found";
                                logBytes = new UTF8Encoding().GetBytes(logStr);
                            }

                            var wellPos = firstRow.WellPosition;

                            // wellCount is still 0 at this point, so the log is always posted for
                            // well position 1.
                            wellPos = wellCount + 1;
                            var webClient = WebFactory.ReturnWebClient();
                            webClient.Headers["Content-Type"] = "text/plain";

                            // Status fields go into the query string and the log bytes form the
                            // POST body.
                            webClient.UploadData(WebFactory.BuildUri("api/Sample/UploadCaptureStatus/?sampleId=" + sampleId + "&wellPosition=" + wellPos + "&meldatroSerial=" + firstRow.Status.MeldatroSerial + "&microFirmware=" + firstRow.Status.MicroFirmware +
                                "&softwareVerison=" + firstRow.Status.SoftwareVerison + "&temperature=" + firstRow.Status.Temperature), "POST", logBytes);
                        }

                        #endregion


                        #region Data

                        // Each uploaded row takes the next well position, so the older row is well
                        // 1 and the newer row is well 2.
                        foreach(var data in dataRows)
                          {
                            var wellPosition = data.WellPosition;
                            wellPosition = wellCount + 1;

                            // uEye cameras, and boards whose PCB version is anything other than
                            // "2.1", upload one focus-stacked image per well. Other boards upload
                            // every image in the row's Images list.
                            if (data.Status.IsUEyeCamera() || data.Status.PcbVersion != "2.1")
                            {
                                if (data.FocusStackedImage != null)
                                {
                                    string captureTime = null;
                                    var toCTS = data.FocusStackedImage.CaptureTime;
                                    // A null capture time is passed on as an empty value in the
                                    // query string.
                                    if (toCTS.HasValue)
                                    {
                                        // "HH" is the 24-hour clock, so morning and afternoon
                                        // times stay distinct.
                                        captureTime = toCTS.Value.ToString("yyyy-MM-dd HH:mm");
                                    }

                                    // Without stored dimensions the image is posted whole in one
                                    // request. With both dimensions present, the chunked container
                                    // path below is used, because it sends width and height when
                                    // the container is created.
                                    if (data.FocusStackedImage.Width == null || data.FocusStackedImage.Height == null)
                                    {
                                        var imageWebClient = WebFactory.ReturnWebClient();
                                        imageWebClient.Headers["Content-Type"] = "image/jpeg";
                                        var checksum = ChecksumHelper.CreateChecksum(data.FocusStackedImage.ImageBytes);
                                        bool success = false;
                                        // The server replies with a JSON boolean; the upload is
                                        // tried at most twice before it counts as failed.
                                        for (var i=0; i < 2 && !success; i++)
                                        {
                                            var response = imageWebClient.UploadData(WebFactory.BuildUri("api/sample/UploadMicroIPhoto/?sampleId={0}&wellPosition={1}&illuminationIntensity={2}" +
                                                                                                   "&cameraStepperPosition={3}&cassetteStepperPosition={4}&localChecksum={5}&clientId={6}&staffId={7}&captureTime={8}",
                                            data.SampleId, wellPosition, data.FocusStackedImage.IlluminationIntensity, data.FocusStackedImage.CameraStepperPosition, data.FocusStackedImage.CassetteStepperPosition, checksum, data.FocusStackedImage.ClientId, data.FocusStackedImage.StaffId, captureTime), "POST", data.FocusStackedImage.ImageBytes);
                                            success = JsonConvert.DeserializeObject<bool>(Encoding.ASCII.GetString(response));
                                        }

                                        if (!success)
                                        {
                                            // Throwing here skips removal for this sample, so its
                                            // rows stay local and are retried on a later run.
                                            throw new OfflineSyncException(string.Format("Sample image could not be successfully uploaded. SampleId: {0} WellPosition: {1}",
                                                                                   sampleId, wellPosition));
                                        }
                                    }
                                    else
                                    {
                                        //Chunk Photo
                                        //Go get the parts
                                        try
                                        {
                                            // The image is split into 256 KiB (262,144 byte)
                                            // blocks. For example, 600 KiB gives blocks of 256,
                                            // 256 and 88 KiB, so three parts.
                                            var blockSize = 1024*256;
                                            var totalLength = data.FocusStackedImage.ImageBytes.Length;

                                            var imageDataBytes = new List<byte[]>();
                                            var currentIndex = 0;
                                            while (currentIndex < totalLength)
                                            {
                                                var arrayLength = Math.Min(totalLength - currentIndex, blockSize);
                                                var tempArray = new byte[arrayLength];
                                                for (int i = 0; i < arrayLength; i++)
                                                {
                                                    tempArray[i] = data.FocusStackedImage.ImageBytes[currentIndex + i];
                                                }
                                                imageDataBytes.Add(tempArray);

                                                // Advancing by the full block size ends the loop
                                                // after the last short block, because the index then
                                                // passes the total length.
                                                currentIndex += blockSize;
                                            }

                                            var numParts = imageDataBytes.Count;


                                            //Create a 'Container'
                                            var containerWebClient = WebFactory.ReturnWebClient();
                                            // The container call returns the server's image id,
                                            // which every part upload and the final combine must
                                            // quote. Result blocks until the call finishes.
                                            var imgIdStr =
                                                containerWebClient.DownloadStringTaskAsync(
                                                    WebFactory.BuildUri(
                                                        "api/sample/UploadMicroIPhotoCreateContainer/?sampleId={0}&wellPosition={1}&illuminationIntensity={2}" +
                                                        "&cameraStepperPosition={3}&cassetteStepperPosition={4}&clientId={5}&staffId={6}&captureTime={7}&width={8}&height={9}",
                                                        data.SampleId, wellPosition, data.FocusStackedImage.IlluminationIntensity, data.FocusStackedImage.CameraStepperPosition,
                                                        data.FocusStackedImage.CassetteStepperPosition, data.FocusStackedImage.ClientId, data.FocusStackedImage.StaffId,
                                                        captureTime, data.FocusStackedImage.Width, data.FocusStackedImage.Height)).Result;

                                            var imageId = JsonConvert.DeserializeObject<int>(imgIdStr);


                                            //Upload Parts
                                            var uploadTasks = new List<Task<bool>>();
                                            // The parts are started together, each with its own
                                            // retries, and the loop below waits for all of them.
                                            for (var partNum = 0; partNum < numParts; partNum++)
                                            {
                                                var pNum = partNum;
                                                uploadTasks.Add(UploadPart(blockSize, pNum, imageDataBytes[pNum], imageId, data.SampleId, wellPosition));
                                            }

                                            var tasksArr = uploadTasks.ToArray();
                                            Task.WaitAll(tasksArr);

                                            var allSuccess = true;
                                            foreach (var task in uploadTasks)
                                            {
                                                // A single part that fails after all its tries fails
                                                // the whole image.
                                                if (!task.Result)
                                                {
                                                    allSuccess = false;
                                                    break;
                                                }
                                            }

                                            if (allSuccess)
                                            {
                                                // Combining is asked for only once every part has
                                                // reported success, and the call passes the part
                                                // count.
                                                CombineParts(imageId, data.SampleId, wellPosition, numParts).Wait();
                                            }
                                            else
                                            {
                                                throw new OfflineSyncException(string.Format("Sample image could not be successfully uploaded. SampleId: {0} WellPosition: {1}",
                                                                                       sampleId, wellPosition));
                                            }
                                        }
                                        catch (Exception exception)
                                        {
                                            // Every failure in the chunked path ends here,
                                            // including the exceptions thrown just above, and is
                                            // rewrapped with the sample and well in the message.
                                            throw new OfflineSyncException(string.Format("Sample image could not be successfully uploaded. SampleId: {0} WellPosition: {1}",
                                                                                   sampleId, wellPosition), exception);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Used in the failure message to tell which image in the row could
                                // not be sent.
                                var imageCount = 0;
                                foreach (var image in data.Images)
                                {
                                    var webClient = WebFactory.ReturnWebClient();
                                    webClient.Headers["Content-Type"] = "image/jpeg";
                                    var checksum = ChecksumHelper.CreateChecksum(image.ImageBytes);

                                    string captureTime = null;
                                    var toCTS = image.CaptureTime;
                                    if (toCTS.HasValue)
                                    {
                                        captureTime = toCTS.Value.ToString("yyyy-MM-dd HH:mm");
                                    }

                                    var success = false;
                                    var tryCount = 0;
                                    // Each image is tried at most twice. An exception from the web
                                    // client is not retried; it leaves the loop and fails the
                                    // whole sample.
                                    while (!success && tryCount < 2)
                                    {
                                        var response = webClient.UploadData(WebFactory.BuildUri("api/sample/UploadMicroIPhoto/?sampleId={0}&wellPosition={1}&illuminationIntensity={2}" +
                                                                                                   "&cameraStepperPosition={3}&cassetteStepperPosition={4}&localChecksum={5}&clientId={6}&staffId={7}&captureTime={8}",
                                                                                                   data.SampleId, wellPosition, image.IlluminationIntensity, image.CameraStepperPosition, image.CassetteStepperPosition, checksum, image.ClientId, image.StaffId, captureTime), "POST", image.ImageBytes);
                                        success = JsonConvert.DeserializeObject<bool>(Encoding.ASCII.GetString(response));
                                        tryCount++;
                                    }

                                    if (!success)
                                    {
                                        throw new OfflineSyncException(string.Format("Sample image could not be successfully uploaded. SampleId: {0} WellPosition: {1} ImageIndex: {2}",
                                                                                   sampleId, wellPosition, imageCount));
                                    }

                                    imageCount++;
                                }
                            }

                            #region Save New Data Record

                            // The new id is one above the largest stored Id, floored at zero. For
                            // example, a largest Id of -12 gives 0 + 1 = 1.
                            data.Id =
                                Math.Max(0, ReturnData(context).Max(v => v.Id)) + 1;
                            // This increment is what moves the second row to well position 2.
                            wellCount++;

                            #endregion
                        }

                        #endregion

                        //Sample Complete
                        var completeWebClient = WebFactory.ReturnWebClient();
                        // Marks the sample complete on the server only after both wells' images
                        // have been sent.
                        completeWebClient.UploadString(WebFactory.BuildUri("api/Sample/UploadCompleteV2/?sampleId=" + sampleId), "");

                        var photosWebClient = WebFactory.ReturnWebClient();
                        var value = photosWebClient.DownloadString(WebFactory.BuildUri("api/Sample/AllPhotosAdded/" + sampleId));
                        
                        // Every row in the group is removed, including any older extras beyond the
                        // two uploaded rows, along with each row's status, focus-stacked image and
                        // other images.
                        foreach (var grp in group)
                        {
                            context.Set<MeldatroStatus>().Remove(grp.Status);

                            var imgSet = context.Set<MeldatroImage>();

                            if (grp.FocusStackedImage != null)
                            {
                                imgSet.Remove(grp.FocusStackedImage);
                            }

                            // ToList copies the image collection first, so removing items does not
                            // change the collection being looped over.
                            foreach (var img in grp.Images.ToList())
                            {
                                imgSet.Remove(img);
                            }

                            RemoveRecord(grp, context);
                        }

                        // Saving once per sample means that if anything above throws, none of this
                        // sample's removals are saved.
                        context.SaveChanges();

                        //Upload Done - step in substep
                        curSample++;
                        RaiseSubStep(numSamples, curSample);
                    }
                    catch (Exception ex1)
                    {
                        // The error is recorded and the loop goes on to the next sample, so one
                        // bad sample does not stop the others.
                        if (ex == null)
                        {
                            ex = new ExceptionCollection("Exceptions synching MeldatroData");
                        }
                        ex.AddException(ex1);
                    }
                }

                // All collected failures are thrown together after every group has been tried.
                if (ex != null)
                {
                    throw ex;
                }
            }

            // Passing nulls clears the sub-step progress display.
            RaiseSubStep(null, null);
            RaiseMessage("Captured Data Uploaded");
        }

        #endregion


        #region Override Methods

        /// <summary>
        /// Adds the row, its optional focus-stacked image, its status and each of its images in a
        /// fresh context, then saves everything in one call.
        /// </summary>
        public override void AddRecord(MeldatroData data)
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                context.MeldatroData.Add(data);

                if (data.FocusStackedImage != null)
                {
                    context.MeldatroImages.Add(data.FocusStackedImage);
                }

                context.MeldatroStatuses.Add(data.Status);

                foreach (var image in data.Images)
                {
                    context.MeldatroImages.Add(image);
                }

                context.SaveChanges();
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Each part creates its own WebClient, because a WebClient cannot run more than one
        /// request at a time and the parts are uploaded in parallel.
        /// </summary>
        private async Task<bool> UploadPart(int blockSize, int partNum, byte[] data, int imgId, int? sampleId, int wellPosition)
        {
            var wc = WebFactory.ReturnWebClient();
            // The checksum is taken over this part's bytes only and sent with it as localChecksum.
            var checksum = ChecksumHelper.CreateChecksum(data);

            var success = false;
            var tryCount = 0;
            // A part is tried at most four times, until the server returns true.
            while (!success && tryCount < 4)
            {
                var responseStr = await wc.UploadDataTaskAsync(WebFactory.BuildUri("/api/sample/UploadMicroIPhotoPart?imgId={0}&sampleId={1}&wellPosition={2}&blockSize={3}&partNumber={4}&localChecksum={5}",
                    imgId, sampleId, wellPosition, blockSize, partNum, checksum), data);
                // The reply is decoded as UTF-8 JSON and read as a boolean.
                success = JsonConvert.DeserializeObject<bool>(new UTF8Encoding().GetString(responseStr));
                tryCount++;
            }

            return success;
        }
        /// <summary>
        /// Asks the server to combine the uploaded parts for the image id; the response text is not
        /// used.
        /// </summary>
        private async Task CombineParts(int imgId, int? sampleId, int wellPosition, int numParts)
        {
            await WebFactory.ReturnWebClient().DownloadStringTaskAsync(WebFactory.BuildUri("/api/sample/CombineMicroIPhotoParts?imgId={0}&sampleId={1}&wellposition={2}&numParts={3}",
                                                                    imgId, sampleId, wellPosition, numParts));
        }
        #endregion
    }
}
