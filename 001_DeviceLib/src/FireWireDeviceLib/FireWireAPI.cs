using System;
using System.Runtime.InteropServices;
using static FireWireDeviceLib.FireWireConstants;

namespace FireWireDeviceLib
{
    /// <summary>
    /// Thin P/Invoke layer over the native FireWire library. All calls act on the camera most
    /// recently chosen with w_SelectCamera, so calls for different cameras must not interleave.
    /// </summary>
    public class FireWireAPI
    {
        /// <summary>
        /// Resolved against the process working directory, not the assembly folder.
        /// </summary>
        public const String FW_DLL = ".\\FireWireCamLib.dll";
        #region check if there are cameras connected to firewire
        /// <summary>
        /// Checks for connected camera nodes.
        /// </summary>
        /// <returns> false if there are no connected cameras, true otherwise</returns>
        [DllImport(FW_DLL, EntryPoint = "w_CheckLink")]
        public static extern int w_CheckLink();
        #endregion

        #region unique ID
        /// <summary>
        /// get the unique id for connected camera.
        /// </summary>
        /// <returns>-1 if id could not be read, id otherwise</returns>
        [DllImport(FW_DLL, EntryPoint = "w_GetUniqueID")]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern int w_GetUniqueID();
        #endregion

        #region camera selec and init
        /// <summary>
        /// Select the camera with the given number (in FireWire terms node).
        /// </summary>
        /// <param name="node">the camera to select (in the range 0...numberOfCameras-1)</param>
        /// <returns>0 if success otherwise error code</returns>
        [DllImport(FW_DLL, EntryPoint = "w_SelectCamera")]
        public static extern int w_SelectCamera(int node);
        /// <summary>
        /// Initialize the selected camera. All necessary firewire and camera communcation structures are initailzed.
        /// </summary>
        /// <returns>0 if success otherwise error code</returns>
        [DllImport(FW_DLL, EntryPoint = "w_InitCamera")]
        public static extern int w_InitCamera();

        #endregion

        #region Video mode handling
        /// <summary>
        /// Checks whether the given format and mode are available on the selected camera.
        /// </summary>
        /// <param name="IFormat"></param>
        /// <param name="IMode"></param>
        /// <returns>true if available, false otherwise</returns>
        [DllImport(FW_DLL, EntryPoint = "w_GetAvailableModes")]
        public static extern bool w_GetAvailableModes(int IFormat, int IMode);

        #region set video format
        /// <summary>
        /// Set the video format.
        /// </summary>
        /// <param name="par">
        /// One of the following values:
        /// VIDEO_FORMAT0 640 x 480 max (VIDEO_MODE_320x240_YUV422, VIDEO_MODE_640x480_YUV411, VIDEO_MODE_640x480_YUV422, VIDEO_MODE_640x_480RGB, VIDEO_MODE_640x480_MONO8, VIDEO_MODE_640x480_MONO16),
        /// VIDEO_FORMAT1 1024 x 768 max (VIDEO_MODE_1_800x600_YUV422, VIDEO_MODE_1_800x600_RGB,VIDEO_MODE_1_800x600_MONO8, VIDEO_MODE_1024x768_YUV422,VIDEO_MODE_1024x768_RGB, VIDEO_MODE_1024x768_MONO8, VIDEO_MODE_800x600_MONO16, VIDEO_MODE_1024x768_MONO16)
        /// VIDEO_FORMAT2 1600 x 1200 max (VIDEO_MODE_1_1280x960_YUV422,VIDEO_MODE_1_1280x960_RGB, VIDEO_MODE_1_1280x960_MONO8, VIDEO_MODE_1_1600x1200_YUV422, VIDEO_MODE_1_1600x1200_RGB, VIDEO_MODE_1_1600x1200_MONO8, VIDEO_MODE_1280x960_MONO16, VIDEO_MODE_1600x1200_MONO16)
        /// VIDEO_FORMAT6 STILL IMAGE (VIDEO_MODE_STILL_IMAGE)
        /// </param>        
        /// <returns></returns>
        [DllImport(FW_DLL, EntryPoint = "w_SetVideoFormat")]
        public static extern int w_SetVideoFormat(ulong par);
        /// <summary>
        /// Get the video format.
        /// </summary>
        /// <returns></returns>        
        [DllImport(FW_DLL, EntryPoint = "w_GetVideoFormat")]
        public static extern int w_GetVideoFormat();
        #endregion
        #region set video frame rate
        /// <summary>
        /// Set the video framerate
        /// </summary>
        /// <param name="par">VIDEO_FRAMERATE_1_875,VIDEO_FRAMERATE_3_75,VIDEO_FRAMERATE_7_5,VIDEO_FRAMERATE_15,VIDEO_FRAMERATE_30,VIDEO_FRAMERATE_60, VIDEO_FRAMERATE_120, VIDEO_FRAMERATE_240</param>        
        /// <returns></returns>
        [DllImport(FW_DLL, EntryPoint = "w_SetVideoFrameRate")]
        public static extern int w_SetVideoFrameRate(ulong par);
        /// <summary>
        /// Get the video framerate.
        /// </summary>        
        /// <returns> current framerate</returns>
        [DllImport(FW_DLL, EntryPoint = "w_GetVideoFrameRate")]
        public static extern int w_GetVideoFrameRate();
        #endregion

        #region set video mode
        /// <summary>
        /// Set the video mode.
        /// </summary>
        /// <param name="par">(VIDEO_MODE_320x240_YUV422, VIDEO_MODE_640x480_YUV411, VIDEO_MODE_640x480_YUV422, VIDEO_MODE_640x480_RGB, VIDEO_MODE_640x480_MONO8, VIDEO_MODE_640x480_MONO16,
        /// VIDEO_MODE_1_800x600_YUV422, VIDEO_MODE_1_800x600_RGB,VIDEO_MODE_1_800x600_MONO8, VIDEO_MODE_1024x768_YUV422,VIDEO_MODE_1024x768_RGB, VIDEO_MODE_1024x768_MONO8, VIDEO_MODE_800x600_MONO16, VIDEO_MODE_1024x768_MONO16,
        /// VIDEO_MODE_1_1280x960_YUV422,VIDEO_MODE_1_1280x960_RGB, VIDEO_MODE_1_1280x960_MONO8, VIDEO_MODE_1_1600x1200_YUV422, VIDEO_MODE_1_1600x1200_RGB, VIDEO_MODE_1_1600x1200_MONO8, VIDEO_MODE_1280x960_MONO16, VIDEO_MODE_1600x1200_MONO16, VIDEO_MODE_STILL_IMAGE)</param>
        /// <returns>0 if all is ok, otherwise error code</returns>
        [DllImport(FW_DLL, EntryPoint = "w_SetVideoMode")]
        public static extern int w_SetVideoMode(ulong par);
        /// <summary>
        /// Get the video mode.
        /// </summary>
        /// <returns></returns>
        [DllImport(FW_DLL, EntryPoint = "w_GetVideoMode")]
        public static extern int w_GetVideoMode();
        #endregion

        #endregion
        #region get various camera information
        /// <summary>
        /// Get the number of connected cameras.
        /// </summary>
        /// <returns>number of connected cameras.</returns>
        [DllImport(FW_DLL, EntryPoint = "w_GetNumberCameras")]
        public static extern int w_GetNumberCameras();
        /// <summary>
        /// Get the width of the frame
        /// </summary>
        /// <returns>current width of the frame</returns>
        [DllImport(FW_DLL, EntryPoint = "w_GetWidth")]
        public static extern int w_GetWidth();
        /// <summary>
        /// Get the height of the frame.
        /// </summary>
        /// <returns>current height of the frame</returns>
        [DllImport(FW_DLL, EntryPoint = "w_GetHeight")]
        public static extern int w_GetHeight();
       
        #region Vendor and Model names

        /// <summary>
        /// Returns the library's own ANSI name buffer; the caller reads it with
        /// Marshal.PtrToStringAnsi and does not free it.
        /// </summary>
        [DllImport(FW_DLL, EntryPoint = "w_GetModelName")]
        public static extern IntPtr w_GetModelName();
 
        /// <summary>
        /// Returns a raw native pointer, so callers need unsafe code and must know who owns the
        /// memory.
        /// </summary>
        [DllImport(FW_DLL, EntryPoint = "w_GetVendorName")]
        public unsafe static extern char* w_GetVendorName();
        #endregion
        #endregion
        #region Image capture

        /// <summary>
        /// Starts continous image capture.
        /// </summary>
        /// <returns>0 if success, otherwise error code</returns>
        [DllImport(FW_DLL, EntryPoint = "w_StartImageCapture")]
        public static extern int w_StartImageCapture();
        /// <summary>
        /// Stop continous image capture.
        /// </summary>
        /// <returns>0 if success, otherwise error code</returns>
        [DllImport(FW_DLL, EntryPoint = "w_StopImageCapture")]
        public static extern int w_StopImageCapture();
        /// <summary>
        /// Capture the current image. This function will block until the image in grabbed. You have to care for your self that multiple
        /// calls do not happen.
        /// </summary>
        /// <returns>0 if success, otherwise error code</returns>
        [DllImport(FW_DLL, EntryPoint = "w_CaptureImage")]
        public static extern int w_CaptureImage();
        #endregion
        #region image data extraction
        /// <summary>
        /// Returns the native library's own pointer to the raw image data. Its length is not known
        /// here, so the caller copies it out with Marshal.Copy and the length of the current mode.
        /// </summary>
        [DllImport(FW_DLL, EntryPoint = "w_get_m_pData")]
        public static extern IntPtr w_get_m_pData();
        /// <summary>
        /// The caller allocates the buffer; it must hold width*height*3 bytes for the current mode.
        /// </summary>
        [DllImport(FW_DLL, EntryPoint = "w_getRGB")]
        public static extern void w_getRGB([MarshalAs(UnmanagedType.LPArray)] byte[] pBitmap);
       #endregion
        #region brightness
        /// <summary>
        /// Sets the brightness. Value can be the following values:
        /// Only for stype fcBrightness:
        /// #define NO_LOW_PASS_FILTER          -1
        /// #define LOW_PASS_FILTER_MIN_CUTOFF      0
        /// #define LOW_PASS_FILTER_MAX_CUTOFF      3
        /// For other styles: - 0 (off) 1 (min) 2 (max)
        /// </summary>
        /// <param name="value"></param>
        [DllImport(FW_DLL, EntryPoint = "w_SetBrightness")]
        public static extern void w_SetBrightness(int value);
        /// <summary>
        /// Get the parameter information of the brightness.
        /// </summary>
        /// <param name="tempPar"></param>
        [DllImport(FW_DLL, EntryPoint = "w_GetBrightnessPar")]
        public static extern void w_GetBrightnessPar(ref ImageFormat.PAR_STRUCT tempPar);
        /// <summary>
        /// Set the brightness auto
        /// </summary>
        /// <param name="value">true (auto), false (manual)</param>
        [DllImport(FW_DLL, EntryPoint = "w_SetBrightnessAuto")]
        public static extern void w_SetBrightnessAuto(bool value);

        /// <summary>
        /// Returns only the raw current value; w_GetBrightnessPar gives the range and auto/manual
        /// state as well.
        /// </summary>
        [DllImport(FW_DLL, EntryPoint = "w_GetBrightness")]
        public static extern ushort w_GetBrightness();
        #endregion
        #region other camera stuff
        /// <summary>
        /// Sets the automatic exposure
        /// </summary>
        /// <param name="value"> #define AUTOEXPOSURE_ABS 254
        /// #define AUTOEXPOSURE_REL 255
        /// #define AUTOEXPOSURE_ONE_PUSH_ABS 0
        /// #define AUTOEXPOSURE_ONE_PUSH_REL 1
        /// #define AUTOEXPOSURE_OFF -1</param>
        [DllImport(FW_DLL, EntryPoint = "w_SetAutoExposure")]
        public static extern void w_SetAutoExposure(int value);

        /// <summary>
        /// Set sharpness
        /// Sharpness> value=1 (min) ... value=5 (max)
        /// </summary>
        /// <param name="value"></param>
        [DllImport(FW_DLL, EntryPoint = "w_SetSharpness")]
        public static extern void w_SetSharpness(int value);
        /// <summary>
        /// Set White Balance u/v gain
        /// Each value 0-(-42) ... off - 73, color->color
        /// </summary>
        /// <param name="u"></param>
        /// <param name="v"></param>
        [DllImport(FW_DLL, EntryPoint = "w_SetWhiteBalance")]
        public static extern void w_SetWhiteBalance(int u, int v);
        /// <summary>
        /// set White Balance to automatic or manuell
        /// </summary>
        /// <param name="value"></param>
        [DllImport(FW_DLL, EntryPoint = "w_SetWhiteBalanceAuto")]
        public static extern void w_SetWhiteBalanceAuto(bool value);
        /// <summary>
        /// get the white bilance parameters
        /// </summary>
        /// <param name="tempPar"></param>
        [DllImport(FW_DLL, EntryPoint = "w_GetWhiteBalance")]
        public static extern void w_GetWhiteBalance(ref ImageFormat.PAR_STRUCT tempPar);

        /// <summary>
        /// Set hue (if camera supports)
        /// </summary>
        /// <param name="value"></param>
        [DllImport(FW_DLL, EntryPoint = "w_SetHue")]
        public static extern void w_SetHue(int value);
        /// <summary>
        /// Set saturation (if camera supports) Saturation> value=1 (min) ... value=5 (max)
        /// </summary>
        /// <param name="value"></param>
        [DllImport(FW_DLL, EntryPoint = "w_SetSaturation")]
        public static extern void w_SetSaturation(int value);
        /// <summary>
        /// Set gamma (if camera supports) FOR BLACK/WHITE & COLOR CAMERAS: value=1 ... value=5
        /// </summary>
        /// <param name="value"></param>
        [DllImport(FW_DLL, EntryPoint = "w_SetGamma")]
        public static extern void w_SetGamma(int value);
        /// <summary>
        /// Set shutter (if camera supports) shutter > values of 0.05/0.054; 0.1/0.136; 0.25/0.277; 0.43/0.468; 0.61/0.612; 0.76/0.739; 0.87/0.837; 0.99/0.934 - depends on video mode
        /// </summary>
        /// <param name="value"></param>
        [DllImport(FW_DLL, EntryPoint = "w_SetShutter")]
        public static extern void w_SetShutter(int value);
        /// <summary>
        /// Set gain (if camera supports) gain> Values: 0.1; 0.3; 0.5; 0.76; 1.02; 1.51; 2.05; 2.99;5.23
        /// </summary>
        /// <param name="value"></param>
        [DllImport(FW_DLL, EntryPoint = "w_SetGain")]
        public static extern void w_SetGain(int value);
        #endregion

        /// <summary>
        /// Acquisition start/stop pairs with w_AcquireImage, separate from the continuous capture
        /// calls.
        /// </summary>
        [DllImport(FW_DLL, EntryPoint = "w_StartImageAcquisition")]
        public static extern int w_StartImageAcquisition();
        [DllImport(FW_DLL, EntryPoint = "w_StopImageAcquisition")]
        public static extern int w_StopImageAcquisition();
        /// <summary>
        /// Capture and process one frame from the FireWire WDC bus on which the camera is connected
        /// </summary>
        /// <remarks>
        /// This method aquires one image from the specified firewire node (= unique camera number) and writes it image
        /// buffer.
        /// This method waits for the image.
        /// </remarks>
        /// <returns>
        /// 0 on success or an applicationspecific error code
        /// </returns>
        [DllImport(FW_DLL, EntryPoint = "w_AcquireImage")]
        public static extern int w_AcquireImage();

    }
}
