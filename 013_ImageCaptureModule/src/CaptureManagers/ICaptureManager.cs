using LanviZa.Log;
using LanviZa.Resources.Events;
using LanviZa.Resources.Log;
using LanviZa.Resources.Parameters;
using LanviZa.Resources.Status;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalreTra.Models;
using RalreTra.Shared;

namespace ImageCaptureModule.CaptureManagers
{
    /// <summary>
    /// Interface for managing image capture parameters and image storage
    /// </summary>
    public interface ICaptureManager
    {
        /// <summary>
        /// Get or set value to indicate whether to use the local storage repository
        /// </summary>
        bool UseLocalStore { get; set; }

        /// <summary>
        /// Load capture parameters given the sample ID and the API microcontroller status
        /// </summary>
        /// <param name="sampleId">Sample unique identifier</param>
        /// <param name="apiStatus">API microcontroller status</param>
        /// <returns>Working capture parameters for given sample ID</returns>
        /// <remarks>User should set UseLocalStore (above) appropriately before calling this function.</remarks>
        Task<CaptureParameters> LoadCaptureParameters(int sampleId, LanviZaStatus apiStatus);

        /// <summary>
        /// Store captured images and the capture log to the repository
        /// </summary>
        /// <param name="sampleId">Sample unique identifier</param>
        /// <param name="captureTime">Time the images were captured</param>
        /// <param name="status">Final API status</param>
        /// <param name="imagePaths">Captured image paths</param>
        /// <param name="logFilePath">Path of the log file to store</param>
        /// <returns>Whether the images were successfully stored</returns>
        Task<bool> StoreImages(int sampleId, DateTime captureTime, LanviZaStatus status, IEnumerable<ImagePathEventArgs> imagePaths, string logFilePath);
    }
}
