/*
 * Holds captured image data and the static folder settings used to build save paths.
 * CameraImageType records a resolution and media description, and its fields keep their
 * placeholder values until set. MicroscopeImage pairs a Bitmap with the drive and cassette states,
 * the stepper positions and the LED value recorded with it. ToMeldatroImage copies these into a
 * MeldatroImage.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ElbeRen;
using LanviZa;

namespace IxvoTra.Camera
{
    public class CameraImageType
    {
        public Size Resolution = Size.Empty;
        public string MediaType = "unknown";
        public MicroscopeCamera.CameraResolutions CameraResolution = MicroscopeCamera.CameraResolutions.Unknown;
        public int MediaNum = -1;
        public override string ToString()
        {
            string ret = "";
            ret += "Resolution: " + Resolution;
            ret += " MediaType: " + MediaType;
            ret += " CameraResolution: " + CameraResolution.ToString();
            ret += " MediaNum: " + MediaNum;

            return ret;
        }
    }

    public class MicroscopeImage
    {
        public static string BaseSavePath
        {
            // Under the per-user roaming application data folder, for example
            // C:\Users\<user>\AppData\Roaming\Meldatro\Images.
            get { return string.Format(@"{0}\Meldatro\Images", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)); }
        }

        public static DateTime TakeMeasurementTime;
        /// <summary>
        /// Static, so one value is shared by every caller of SavePath; changing it redirects all
        /// later SavePath results.
        /// </summary>
        public static string SampleName;

        public static string SavePath
        {
            // A null SampleName falls back to the folder name NoSampleName; for example,
            // SampleName S7 gives BaseSavePath\S7.
            get { return string.Format(@"{0}\{1}", BaseSavePath, SampleName ?? "NoSampleName"); }
        }

        public static string WellSavePath { get; set; }

        public string Message;
        public Bitmap Image;

        public MeldatroConstants.CameraDriveStates CameraState;
        public long CameraPos;
        public MeldatroConstants.CassetteStates CassetteState;
        public long CasssettePos;
        public int LedValue;

        /// <summary>
        /// Gives the message, then the pixel size when an image is set; for example, "scan Image:
        /// [640,480]".
        /// </summary>
        public override string ToString()
        {
            string ret = Message;
            if (Image != null)
            {
                ret += " Image: [" + Image.Width + "," + Image.Height + "]";
            }
            return ret;
        }

        /// <summary>
        /// The long positions are cast to int, which wraps values outside the int range in the
        /// default unchecked context. The Bitmap reference itself is assigned, so both objects
        /// refer to the same Bitmap.
        /// </summary>
        public MeldatroImage ToMeldatroImage()
        {
            return new MeldatroImage {
                Image = Image,
                IlluminationIntensity = LedValue,
                CassetteStepperPosition = (int)CasssettePos,
                CameraStepperPosition = (int)CameraPos,
                CassetteState = CassetteState,
                CameraState = CameraState,
            };
        }
    }
}
