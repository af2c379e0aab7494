using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Sync;
using LanviZa.Log;
using LanviZa.Resources.Events;
using LanviZa.Resources.Log;
using LanviZa.Resources.Parameters;
using LanviZa.Resources.Status;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DalbeNia.Web.Models;
using RalreTra.Models;

namespace ImageCaptureModule.CaptureManagers
{
    /// <summary>
    /// Instance class to store and load image and parameter files
    /// to/from two repositories: central database or local database
    /// </summary>
    public class CaptureManager : ICaptureManager
    {
        #region Public Properties
        /// <summary>
        /// Indicates whether to load/store images from our local server or from offline at the sample location
        /// </summary>
        /// <remarks>
        /// Before this property is set, FecpakG2DataSync has to be setup with the local server and authenticated.
        /// One can create a FecpakG2DataSync instance for offline services and authenticate.
        /// Then set th value of this property to true for local services and false for online services.
        /// </remarks>
        public bool UseLocalStore { get; set; }
        #endregion

        #region Singleton Instance
        private static object instanceSyncLock = new object();
        /// <summary>
        /// Singleton instance of the capture manager
        /// </summary>
        private static ICaptureManager _Instance = null;
        /// <summary>
        /// The private constructor forces all access to go through Instance.
        /// </summary>
        private CaptureManager() { }

        /// <summary>
        /// Static property with lock to provide singleton
        /// </summary>
        public static ICaptureManager Instance
        {
            get
            {
                // This is double-checked locking. The lock is taken only while no instance exists,
                // and the second check stops two threads that both passed the first check from
                // each creating an instance.
                if (_Instance == null)
                {
                    lock (instanceSyncLock)
                    {
                        if (_Instance == null)
                            _Instance = new CaptureManager();
                    }
                }

                return _Instance;
            }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Load capture parameters given the proper sampleId
        /// </summary>
        /// <param name="sampleId">Unique sample ID</param>
        /// <returns>Woring capture parameters for given sample ID</returns>
        public async Task<CaptureParameters> LoadCaptureParameters(int sampleId, LanviZaStatus apiStatus)
        {
            // At most one of clientId and staffId is set, and staff takes priority when both are
            // signed in.
            int? clientId = null;
            int? staffId = null;

            if (WebFactory.Staff != null)
                staffId = WebFactory.Staff.StaffId;
            else if (WebFactory.Client != null)
                clientId = WebFactory.Client.ClientID;

            // With neither identity set, the method falls through to null in both the local and
            // the web branch.
            if (UseLocalStore)
            {
                if (clientId.HasValue)
                {
                    // This returns null when the stored settings have no matching entry, and the
                    // caller then gets no parameters.
                    var parameters = ClientSyncData.Instance.ReturnClientMicroIParametersBySubmissionSampleId(sampleId, true, apiStatus.MicroControllerStatus.SerialNumber);
                    //support original fecpak database version
                    if (parameters == null)
                        return null;

                    // Illumination is passed for both illumination arguments. The Boolean and
                    // integer arguments are fixed and do not come from the stored settings.
                    return new CaptureParameters(
                        parameters.ClientMicroIUEyeWellSearchExposure.Value,
                        parameters.ClientMicroIIlluminationValue.Value,
                        parameters.ClientMicroICameraExposureValue.Value,
                        parameters.ClientMicroIIlluminationValue.Value,
                        parameters.ClientMicroICameraExposureAuto.Value,
                        false,
                        parameters.ClientMicroIManualFocusHeightsList(),
                        true,
                        parameters.ClientMicroIWaitBeforeInitialSec.Value,
                        parameters.ClientMicroIWaitAfterMoveSec.Value,
                        1
                        );
                }
                else if(staffId.HasValue)
                {
                    var parameters = SharedSyncData.Instance.ReturnMicroIParametersBySample(sampleId, true, apiStatus.MicroControllerStatus.SerialNumber);
                    if (parameters == null)
                        return null;

                    // This uses the same argument layout as the client branch, but reads the staff
                    // fields.
                    return new CaptureParameters(
                        parameters.StaffMicroIUEyeWellSearchExposure.Value,
                        parameters.StaffMicroIIlluminationValue.Value,
                        parameters.StaffMicroICameraExposureValue.Value,
                        parameters.StaffMicroIIlluminationValue.Value,
                        parameters.StaffMicroICameraExposureAuto.Value,
                        false,
                        parameters.StaffMicroIManualFocusHeightsList(),
                        true,
                        parameters.StaffMicroIWaitBeforeInitialSec.Value,
                        parameters.StaffMicroIWaitAfterMoveSec.Value,
                        1
                        );
                }
            }
            else
            {
                ICDParameter capSettings = null;
                try
                {
                    // The camera flag is always sent as true.
                    string request = string.Format("MicroICameraParametersUsingSampleID/?sampleid={0}&isUEyeCam={1}&serialNumber={2}", sampleId, true, apiStatus.MicroControllerStatus.SerialNumber);
                    var result = await WebFactory.ReturnWebClient().DownloadStringTaskAsync(RalreTra.Shared.WebFactory.BuildUri(string.Format("api/ICD/{0}", request)));
                    capSettings = JsonConvert.DeserializeObject<ICDParameter>(result);
                }
                catch (Exception e)
                {
                    // A download or deserialization failure is only logged, and the method then
                    // returns null.
                    MessageLog.Instance.LogMessage(GetType(), MessageType.Error, string.Format("Error downloading capture settings. Exception:{0}{1}", Environment.NewLine, e.ToString()), "LoadCaptureParameters");
                }

                if (capSettings == null)
                    return null;

                if (clientId.HasValue)
                {
                    // Several test fields are passed straight through here, but the camera
                    // exposure value is unwrapped with .Value.
                    return new CaptureParameters(
                        capSettings.ClientTestUEyeWellSearchExposure,
                        capSettings.ClientTestIlluminationValue,
                        capSettings.ClientTestCameraExposureValue.Value,
                        capSettings.ClientTestIlluminationValue,
                        capSettings.ClientTestCameraExposureAuto,
                        false,
                        capSettings.ClientTestManualFocusHeightsList(),
                        true,
                        capSettings.ClientTestWaitBeforeInitialSec,
                        capSettings.ClientTestWaitAfterMoveSec,
                        1
                        );
                }
                else if (staffId.HasValue)
                {
                    return new CaptureParameters(
                        capSettings.StaffTestUEyeWellSearchExposure,
                        capSettings.StaffTestIlluminationValue,
                        capSettings.StaffTestCameraExposureValue.Value,
                        capSettings.StaffTestIlluminationValue,
                        capSettings.StaffTestCameraExposureAuto,
                        false,
                        capSettings.StaffTestManualFocusHeightsList(),
                        true,
                        capSettings.StaffTestWaitBeforeInitialSec,
                        capSettings.StaffTestWaitAfterMoveSec,
                        1
                        );
                }
            }
            return null;
        }

        /// <summary>
        /// Save captured images and log to repository
        /// </summary>
        /// <param name="sampleId">Sample ID these images belong to</param>
        /// <param name="captureTime">Time the capture images were taken</param>
        /// <param name="status">Final API status</param>
        /// <param name="imagePaths">List of captured images</param>
        /// <param name="logFilePath">Path of log file being stored</param>
        /// <returns>Whether capture images were successfully stored to repository</returns>
        /// <remarks>
        /// This functions attempts to add an API log and capture images to the repository.
        /// If both operations succeed, the function returns success; otherwise it returns failure.
        /// </remarks>
        public async Task<bool> StoreImages(int sampleId, DateTime captureTime, LanviZaStatus status, IEnumerable<ImagePathEventArgs> imagePaths, string logFilePath)
        {
            // function overview:
            //    try uploading the log
            //    if success, try uploading the images.
            //       in the case that upload of all images succeeds:     return true
            //       in the case of partial upload success or failure:   return false
            //    in the case of log upload failure,                     return false

            int? clientId = null;
            int? staffId = null;

            // This string is used only in the container request, while the local store keeps the
            // full DateTime.
            string captureTimeString = captureTime.ToString("yyyy-MM-dd HH:mm");

            if (WebFactory.Staff != null)
                staffId = WebFactory.Staff.StaffId;
            else if (WebFactory.Client != null)
                clientId = WebFactory.Client.ClientID;

            //read log file
            byte[] logData = null;

            //logData remains null if the log file is missing or cannot be unlocked yet
            if (!string.IsNullOrWhiteSpace(logFilePath) && File.Exists(logFilePath))
            {
                //5MB: 1024B/KB * 1024KB/MB * 5MB
                int maxSize = 1024 * 1024 * 5;
                // FileShare.ReadWrite lets the log be read while the capture process may still
                // have it open for writing.
                using (var logStream = new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Logs over 5 MB keep only their first 5 MB, followed by a note giving the
                    // original length. For example, a 6 MB log becomes 5242880 bytes plus the
                    // UTF-8 suffix text.
                    if (logStream.Length > maxSize)
                    {
                        string suffixText = string.Format("{0}{0}--------------------------------{0}Log file truncated to {1}B from {2}B", Environment.NewLine, maxSize, logStream.Length);
                        byte[] suffix = new UTF8Encoding().GetBytes(suffixText);
                        logData = new byte[maxSize + suffix.Length];
                        logStream.Read(logData, 0, maxSize);
                        // This copies the suffix bytes into the space after the first maxSize
                        // bytes.
                        for (int i = maxSize; i < logData.Length; i++)
                        {
                            int j = i - maxSize;
                            logData[i] = suffix[j];
                        }
                    }
                    else
                    {
                        logData = new byte[logStream.Length];
                        logStream.Read(logData, 0, (int)logStream.Length);
                    }
                }
            }

            // The log step always has some data to send, even when the file could not be read.
            if (logData == null)
            {
                //replace log data info text if log is still locked or not available
                string message = "Log not found";
                logData = new UTF8Encoding().GetBytes(message);
            }

            //store log
            if (UseLocalStore)
            {
                MeldatroLog log = new MeldatroLog()
                {
                    SampleId = sampleId,
                    LogData = logData
                };

                // Only ClientSyncData receives the log when storing locally, whatever the
                // signed-in identity is.
                ClientSyncData.Instance.AddCaptureLog(log);
            }
            else
            {
                var client = WebFactory.ReturnWebClient();
                client.Headers["Content-Type"] = "text/plain";
                // The log is posted before any image, so an exception here ends StoreImages before
                // any image is stored.
                await client.UploadDataTaskAsync(WebFactory.BuildUri("api/Sample/UploadCaptureStatus/?sampleId={0}&wellPosition={1}&meldatroSerial={2}&microFirmware={3}&softwareVerison={4}&temperature={5}", sampleId, 1, status.MicroControllerStatus.SerialNumber, status.MicroControllerStatus.FirmwareVersion, status.MicroControllerStatus.PcbVersion, status.MicroControllerStatus.Temperature), "POST", logData);
            }

            //store images
            foreach (ImagePathEventArgs args in imagePaths)
            {
                byte[] imageBytes = null;
                int width = 0;
                int height = 0;

                // Each entry points to a folder, and the stacked JPEG inside it is decoded and
                // then re-encoded to get the bytes and dimensions to store.
                // Read through a file stream: GDI+ opens a path by itself and takes no mapped one.
                using (var file = File.OpenRead(string.Format(@"{0}\images FocusStacked.jpg", args.ImagePath)))
                using (var image = new Bitmap(file))
                {
                    width = image.Width;
                    height = image.Height;
                    using (var stream = new MemoryStream())
                    {
                        image.Save(stream, ImageFormat.Jpeg);
                        imageBytes = stream.ToArray();
                    }
                }

                //store combinations image.wellpos = wellNo * wellPos
                int wellPosition = args.CassetteNumber * args.WellPosition;

                //use local database
                if (UseLocalStore)
                {
                    // The local database write runs on a worker task so that it does not block the
                    // calling thread.
                    await Task.Factory.StartNew(() =>
                    {
                        var data = new MeldatroData
                        {
                            FocusStackedImage = new MeldatroImage
                            {
                                Width = width,
                                Height = height,
                                ImageBytes = imageBytes,
                                ClientId = clientId,
                                StaffId = staffId,
                                CaptureTime = captureTime,
                            },
                            Status = new MeldatroStatus()
                            {
                                CameraType = status.CameraStatus.BoardType,
                                LogPath = logFilePath,
                                MeldatroSerial = status.MicroControllerStatus.SerialNumber,
                                MicroFirmware = status.MicroControllerStatus.FirmwareVersion.ToString(),
                                PcbVersion = status.MicroControllerStatus.PcbVersion,
                                Temperature = status.MicroControllerStatus.Temperature
                            }
                        };

                        // A client id selects the client store. Otherwise the staff store is used,
                        // which also covers the case where neither identity is set.
                        if (clientId != null)
                            ClientSyncData.Instance.AddCapturedData(data);
                        else
                            SharedSyncData.Instance.AddCapturedData(data);
                    });

                    continue;
                }

                //use the web server
                try
                {
                    // Break data into 256KB (256 * 1024B) chunks
                    int blockSize = 256 * 1024;
                    int bytesLength = imageBytes.Length;
                    var blocks = new List<byte[]>();
 
                    // Each block is blockSize bytes except possibly the last. For example, 600000
                    // bytes gives parts of 262144, 262144 and 75712 bytes, so numParts is 3.
                    for (int i = 0; i < bytesLength; i += blockSize)
                    {
                        var length = Math.Min(bytesLength - i, blockSize);
                        byte[] block = new byte[length];
                        for (int j = 0; j < length; j++)
                        {
                            block[j] = imageBytes[i + j];
                        }
                        blocks.Add(block);
                    }

                    int numParts = blocks.Count;

                    //Create MicroIPhoto Container
                    var result = await WebFactory.ReturnWebClient().DownloadStringTaskAsync(WebFactory.BuildUri("api/sample/UploadMicroIPhotoCreateContainer/?sampleId={0}&wellPosition={1}&illuminationIntensity={2}&cameraStepperPosition={3}&cassetteStepperPosition={4}&clientId={5}&staffId={6}&captureTime={7}&width={8}&height={9}", sampleId, wellPosition, 0, 0, 0, clientId, staffId, captureTimeString, width, height));
                    // The container call returns the image id that every part upload and the
                    // combine request refer to.
                    int imgId = JsonConvert.DeserializeObject<int>(result);

                    //Upload parts in parallel
                    var tasks = new List<Task<bool>>();

                    for (int i = 0; i < numParts; i++)
                    {
                        // The per-iteration copy keeps each upload bound to its own part index.
                        int iCopy = i;
                        // The server receives blockSize together with the part number, so it can
                        // place each part at offset partNumber * blockSize.
                        tasks.Add(UploadPart(blockSize, iCopy, blocks[iCopy], imgId, sampleId, wellPosition));
                    }

                    // All parts upload concurrently, and each UploadPart call asks WebFactory for
                    // its own web client.
                    await Task.WhenAll(tasks);

                    //check that all results are true
                    bool success = true;
                    foreach (var t in tasks)
                    {
                        if(!t.Result)
                        {
                            success = false;
                            break;
                        }
                    }

                    // Any part that still fails after its retries stops the whole store and
                    // returns false, and the sample is not marked complete.
                    if (success)
                        await CombineParts(imgId, sampleId, wellPosition, numParts);
                    else
                    {
                        MessageLog.Instance.LogMessage(GetType(), MessageType.Error, string.Format("Sample image could not be successfully uploaded. SampleId: {0} WellPosition: {1}", sampleId, wellPosition), "StoreImages");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    MessageLog.Instance.LogMessage(GetType(), MessageType.Error, string.Format("Sample image could not be successfully uploaded. SampleId: {0} WellPosition: {1}  Exception:{2}{3}", sampleId, wellPosition, Environment.NewLine, e.ToString()), "StoreImages");
                    return false;
                }
            }

            if (UseLocalStore)
                return true;

            //update sample test is completed first so that the cloud database can initialize
            //run notification process, movement of data to cloud and calculation of HIV RNA results
            await WebFactory.ReturnWebClient().UploadStringTaskAsync(WebFactory.BuildUri("api/Sample/UploadCompleteV2/?sampleId=" + sampleId.ToString()), "");

            //instruct online server to add data from sample to cloud database. All
            //data must be cloud database ready before running background iteration
            //to check for completion of tests in order to send notification
            if (clientId != null)
                await WebFactory.ReturnWebClient().DownloadStringTaskAsync(WebFactory.BuildUri("api/Sample/AllPhotosAdded/" + sampleId.ToString()));

            return true;
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// The result is true only if some attempt within the retry limit was confirmed by the
        /// server.
        /// </summary>
        private async Task<bool> UploadPart(int blockSize, int partNum, byte[] data, int imgId, int? sampleId, int wellPosition)
        {
            var wc = WebFactory.ReturnWebClient();

            //create checksum
            string checksum = ChecksumHelper.CreateChecksum(data);

            bool checkSuccess = false;
            int tryCount = 0;
            // Each part is sent up to 4 times in total and stops at the first attempt the server
            // reports as true. An exception from the upload is not retried here but propagates to
            // the caller.
            while (!checkSuccess && tryCount < 4)
            {
                var result = await wc.UploadDataTaskAsync(WebFactory.BuildUri("api/sample/UploadMicroIPhotoPart?imgId={0}&sampleId={1}&wellPosition={2}&blockSize={3}&partNumber={4}&localChecksum={5}", imgId, sampleId, wellPosition, blockSize, partNum, checksum), data);

                // The server replies with a JSON boolean that says whether the part it received
                // matches the local checksum.
                checkSuccess = JsonConvert.DeserializeObject<bool>(new UTF8Encoding().GetString(result));
                tryCount++;
            }

            return checkSuccess;
        }

        /// <summary>
        /// The server is expected to assemble parts 0 to numParts-1 into the image registered under
        /// imgId.
        /// </summary>
        private async Task CombineParts(int imgId, int? sampleId, int wellPosition, int numParts)
        {
            await WebFactory.ReturnWebClient().DownloadStringTaskAsync(WebFactory.BuildUri("api/sample/CombineMicroIPhotoParts?imgId={0}&sampleId={1}&wellposition={2}&numParts={3}", imgId, sampleId, wellPosition, numParts));
        }

        #endregion
    }
}
