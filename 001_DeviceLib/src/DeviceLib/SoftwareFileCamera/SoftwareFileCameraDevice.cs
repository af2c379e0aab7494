/*
 * Simulates a camera by reading image files from a directory and firing each one as a camera image
 * event. The directory comes from settings at construction and is exposed as the single path
 * parameter. Connect and the InputDir setter rescan it into a sorted file list and set IsConnected
 * from whether the directory exists. Each GrabImage loads the next file in that list and wraps to
 * the start, so grabs cycle through the files in order; Disconnect only clears the flag and keeps
 * the list.
 */
using System;
using System.Collections;
using ElbeRen;
using System.Drawing;
using System.IO;
using System.Threading;

namespace DeviceLib.SoftwareFileCamera
{
	public class SoftwareFileCameraDevice : CameraDevice
	{
		private const string DEFAULT_SOURCE_DIR = "c://";
		private const string FILE_CAMERA_PAR_SOURCE_DIR = "SourceDir";
		/// <summary>
		/// Each pattern is searched separately in updateDir, and the order of this array sets the
		/// order of the groups in the grab cycle.
		/// </summary>
		private static string[] IMAGE_FILTERS = { "*.jpg", "*.bmp", "*.gif" };
		
		private Bitmap currentBitmap;

		/// <summary>
		/// Index of the next file to grab; reset to 0 on every rescan and wrapped to 0 once it
		/// reaches the list count.
		/// </summary>
		private int imageCounterPosition; // in the imagefile array

		/// <summary>
		/// Stays null until the first rescan, so GrabImage reports no images before Connect or an
		/// InputDir assignment.
		/// </summary>
		private ArrayList imageFiles = null;
		private string inputDir = "c://";

		public SoftwareFileCameraDevice (string aDeviceName):base(aDeviceName)
		{
			settingsGroupDevice = ElbeRen.Settings.GROUP_DEVICE_FILE_CAMERA;
			object lTempSetting = Settings.GetSettings().GetSetting(Settings.GROUP_DEVICE_FILE_CAMERA, Settings.DEVICE_FILE_CAMERA_SOURCE_DIR);
			// Without a stored setting the field's default value is kept.
			if(lTempSetting != null)
				inputDir = (string) lTempSetting;
			buildParameterList();
			// buildParameterList must run first, because this check reads the path from the
			// parameter it adds; a missing directory only raises an error message, and the device
			// is still constructed.
			if(!Directory.Exists(((DeviceParameter)this.parameterTabel[FILE_CAMERA_PAR_SOURCE_DIR]).ValuePath))
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Error,"Input dir (" + ((DeviceParameter)this.parameterTabel[FILE_CAMERA_PAR_SOURCE_DIR]).ValuePath + ")does not exist.");
		}

		public string InputDir {
			get{ return inputDir;}
			// Assigning rescans at once, which resets the grab position and sets IsConnected.
			set{ inputDir = value; updateDir();}
		}

		public override void GrabImage ()
		{
			GrabImage (null);
		}

		/// <summary>
		/// Fires the next file's image, carrying aMessage.
		/// </summary>
		public override void GrabImage (string aMessage)
		{
			// Wraps back to the first file so the simulated camera cycles endlessly; without any
			// files nothing is grabbed.
			if(imageFiles == null || imageFiles.Count == 0) {
				MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Error, "No input images available.");
				return;
			}
			if(imageCounterPosition >= imageFiles.Count)
				imageCounterPosition = 0;
			// A new Bitmap is created for every grab and handed to listeners through EventData.
			currentBitmap = new Bitmap ((string) imageFiles [imageCounterPosition]);
			cameraEventArg = new CameraDeviceEventArgs ();
			cameraEventArg.EventType = CameraDeviceEventArgs.CameraEventTypes.CameraImage;
			cameraEventArg.EventName = CameraDeviceEventArgs.CameraEventNames.NormalImageAvailable;
			cameraEventArg.EventData = currentBitmap;
			cameraEventArg.EventMessage = aMessage;
			FireCameraEvent (cameraEventArg);
			// Advanced only after the event fires, so an exception from loading the file or from a
			// listener leaves the position on the same file.
			imageCounterPosition ++;
		}

		public override void GrabImage (int numberOfImages)
		{
			for (int i = 0; i < numberOfImages; i++) {
				GrabImage ();
				// sleepTime is in milliseconds and is waited after every grab, including the last.
				Thread.Sleep (sleepTime);
			}
		}

		public override void  Connect ()
		{
			// Stored parameters are applied first; the scan then uses the current inputDir.
			base.setParametersFromXMLfile ();
			this.updateDir ();			
		}
		private void updateDir(){
			imageCounterPosition = 0;
			// build file collection
			imageFiles = new ArrayList ();
			if (!System.IO.Directory.Exists (inputDir)) {
				MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Error, "Input dir (" + inputDir + ")does not exist.");
				// The list has already been replaced with an empty one, so later grabs report no
				// images.
				base.IsConnected = false;
				return;
			}
			// Files are grouped by filter, so all jpg files come before bmp and gif regardless of
			// name; within a filter they are in name order (the file system may list them in any).
			foreach (String fileFilter in IMAGE_FILTERS) {
				string[] fileCollection = Directory.GetFiles (inputDir, fileFilter);
				// Example: c.jpg, A.jpg and b.JPG sort as A.jpg, b.JPG, c.jpg because case is
				// ignored.
				Array.Sort (fileCollection, StringComparer.OrdinalIgnoreCase);
				imageFiles.AddRange (fileCollection);
			}
			base.IsConnected = true;
		}
		
		public override void startStreaming ()
		{
			MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Warning, "Method not implemented.");
		}

		public override void stopStreaming ()
		{
			MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Warning, "Method not implemented.");
		}

		public override void  Disconnect ()
		{
			// The file list and position are kept, and GrabImage does not check this flag.
			base.IsConnected = false;
		}

		private void buildParameterList ()
		{
			DeviceParameter lTempParameter = new DeviceParameter (FILE_CAMERA_PAR_SOURCE_DIR);
			lTempParameter.IsPathParameter = true;
			lTempParameter.ValuePath = this.inputDir;
			base.addParameter (lTempParameter);
		}

		public override DeviceParameter GetParameter (string aParameterName)
		{
			DeviceParameter lTempParameter;
			// Base parameters take precedence; an unknown name raises a warning and yields null.
			if ((lTempParameter = base.GetBaseParameter (aParameterName)) != null)
				return lTempParameter;

			if (parameterTabel.ContainsKey (aParameterName)) {
				lTempParameter = (DeviceParameter)parameterTabel [aParameterName];
				return lTempParameter;
			} else {
				MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Warning, 
                    "Not a valid parameter for this device: " + aParameterName);
			}
			return null;
		}

		public override bool SetParameter (DeviceParameter aParameter)
		{
			// As in GetParameter, the base class gets the first chance; only names already in the
			// table can be replaced, and any other name returns false with a warning.
			if (base.SetBaseParameter (aParameter))
				return true;
			if (parameterTabel.ContainsKey (aParameter.ParameterName)) {
				ReplaceParamterInTable (aParameter);
				return true;
			} else {
				MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Warning, 
                    "Not a valid parameter for this device: " + aParameter.ParameterName);
			}
			return false;
		}
	}
}
