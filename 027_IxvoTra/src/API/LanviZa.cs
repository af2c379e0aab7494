/*
 * Wraps a MeldatroCore as the public API object. The constructor first logs a banner, the log
 * location, the host application's path and version, processor and memory details, and the USB
 * devices. It then creates the core and subscribes to the core's events. A single switch
 * translates core events into MeldatroConstants event types and passes them to
 * OnMeldatroEventHandler, which forwards them into the core. The public event's add and remove
 * accessors store subscribers on that same core. Most command methods check that the core exists,
 * then either delegate to it or log an error. Close raises disconnect events around a bounded wait
 * for the core to close, then force-closes the message handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using LanviZa;
using IxvoTra.Commands;
using System.Management;
using System.Reflection;
using LanviZa.Resources.Usb;

namespace IxvoTra.API
{
    /// <summary>
    /// The LanviZa Class.
    /// Class that interfaces with the rest of the meldatro system.
    /// </summary>
    public class LanviZa : LanviZaBase
    {
        /// <summary>
        /// The meldatro core from where we reroute commands from the communication system
        /// </summary>
        protected MeldatroCore theMeldatroCore = null;  // Will be set up when connection is achieved.

        /// <summary>
        /// The core this API drives, for the panels that show and work it.
        /// </summary>
        public MeldatroCore TheMeldatroCore
        {
            // Start sets this at the end of the constructor, so it is null only while the
            // constructor is still running.
            get { return theMeldatroCore; }
        }

        /// <summary>
        /// The order matters: diagnostics are logged first, and the core is created last through
        /// Start. Both hardware queries run inside their own try blocks, so a failing WMI query
        /// does not stop construction or the creation of the core.
        /// </summary>
        public LanviZa()
        {
            // These three banner lines mark where a session starts in the log. Close writes
            // matching banners around "Closing LanviZa" and "Closed LanviZa".
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, "*************************************");
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, "Started LanviZa");
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, "*************************************");
            // The log directory and file path are logged first, so anyone reading this log can see
            // where later messages are stored.
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, "Logging to directory: " + ElbeRen.MessageHandler.GetAndCreateLogDirectory());
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, "Logging to file: " + ElbeRen.MessageHandler.Instance.LogFilePath);

            // The entry assembly is the executable that loaded this API, not this library. The
            // logged location and version therefore describe the host application.
            var applicationAssembly = Assembly.GetEntryAssembly();
            string applicationLocation = applicationAssembly.Location;
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, string.Format("VERSION: Running from: {0}", applicationLocation));

            // Version.ToString gives the version defined on the assembly, up to four parts
            // (major.minor.build.revision).
            string currentVersion = applicationAssembly.GetName().Version.ToString();
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, string.Format("VERSION: Host Application Version: {0}", currentVersion));

            try
            {
                // Both searchers are created in using blocks, so they are disposed when the block
                // ends, including when a query throws. Any exception in this block ends the
                // hardware logging, and the constructor goes on to the USB listing.
                using (ManagementObjectSearcher processorManagement = new ManagementObjectSearcher("select * from Win32_Processor"))
                {
                    using (ManagementObjectSearcher memoryManagement = new ManagementObjectSearcher("select * from Win32_ComputerSystem"))
                    {
                        // Win32_Processor returns one object per processor package. A machine with
                        // two sockets therefore logs the name and core count twice.
                        foreach (var item in processorManagement.Get())
                        {
                            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, string.Format("SYSTEM: Processor Name: {0}", item["Name"].ToString()));
                            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, string.Format("SYSTEM: Number Of Cores: {0}", item["NumberOfCores"].ToString()));
                        }

                        // Win32_ComputerSystem supplies the memory size, manufacturer, model,
                        // computer name and system type, all logged from the same object.
                        foreach (var item in memoryManagement.Get())
                        {
                            // TotalPhysicalMemory is a byte count. It is turned into a float by
                            // parsing its string form.
                            var availableBytes = item["TotalPhysicalMemory"];
                            float memory = 0;
                            // If parsing fails, the memory line is skipped, but the manufacturer,
                            // model, name and type lines below are still logged.
                            if (float.TryParse(availableBytes.ToString(), out memory))
                            {
                                // Each step divides by 1024 and moves one unit up, stopping at GB.
                                // For example, 17,179,869,184 bytes gives 16,777,216 KB, then
                                // 16,384 MB, then 16 GB. 3,000 bytes gives 2.9296875 KB. Anything
                                // under 1024 stays in B, and anything of 1024 GB or more stays in
                                // GB, such as 2048 GB.
                                float pow = 1024;
                                string unit = "B";
                                if (memory >= pow)
                                {
                                    memory = memory / pow;
                                    unit = "KB";
                                    if (memory >= pow)
                                    {
                                        memory = memory / pow;
                                        unit = "MB";
                                    }
                                    // This check is outside the MB check, but it can only pass
                                    // when the MB division has already run. Without that division
                                    // the value is already below 1024.
                                    if (memory >= pow)
                                    {
                                        memory = memory / pow;
                                        unit = "GB";
                                    }
                                }

                                // The float uses its default formatting, so sizes that are not
                                // round print with a fractional part.
                                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, string.Format("SYSTEM: Total System Memory: {0} {1}", memory, unit));
                            }
                            // These four lines use the same Win32_ComputerSystem object, so they
                            // appear once per object returned.
                            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, string.Format("SYSTEM: Manufacturer: {0}", item["Manufacturer"].ToString()));
                            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, string.Format("SYSTEM: Model: {0}", item["Model"].ToString()));
                            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, string.Format("SYSTEM: Computer Name: {0}", item["Name"].ToString()));
                            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, string.Format("SYSTEM: System Type: {0}", item["SystemType"].ToString()));

                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // The USB listing has its own try block. A failure here logs one status line instead
            // of ending construction, and it does not depend on whether the hardware block above
            // succeeded.
            try
            {
                // GetUSBDevices lets exceptions through to here, so a failure at any point in the
                // query or enumeration ends up in the catch below.
                List<UsbDeviceInfo> devices = GetUSBDevices();
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, "SYSTEM: USB: Connected USB Devices");

                foreach (var device in devices)
                {
                    // Each device is logged on its own line using UsbDeviceInfo's ToString.
                    ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, string.Format("SYSTEM: USB: {0}", device.ToString()));
                }
            }
            catch (Exception)
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, "SYSTEM: USB: Could not get USB devices");
            }


            // Start runs last. After it returns, theMeldatroCore is non-null, and every null check
            // in the command methods below passes.
            Start();

        }

        /// <summary>
        /// Creates the meldatro core, which sets itself going (micro search, then camera), hands it
        /// the properties and routes its events to this API.
        /// </summary>
        private void Start()
        {
            // The core is given the current properties field at once. A value stored by the
            // Properties setter while no core existed reaches the core here.
            theMeldatroCore = new MeldatroCore();
            theMeldatroCore.Properties = properties;
            // There are two subscriptions. Core events go to the translating switch, while data
            // events only get traced and are not raised again.
            theMeldatroCore.TheMeldatroCoreEventHandler += TheMeldatroCore_TheMeldatroCoreEventHandler;
            theMeldatroCore.TheMeldatroEventHandler += TheMeldatroCore_TheMeldatroEventHandler;
        }

        /// <summary>
        /// Finds all of the usb devices connected to the system
        /// </summary>
        /// <returns>The list of usb devices connected</returns>
        private static List<UsbDeviceInfo> GetUSBDevices()
        {
            // Each object returned by the Win32_USBHub query becomes one UsbDeviceInfo, built from
            // its DeviceID, PNPDeviceID and Description strings. The list keeps the order of the
            // query.
            List<UsbDeviceInfo> devices = new List<UsbDeviceInfo>();

            ManagementObjectCollection collection;
            // The searcher is disposed right after Get, but the collection it returned is kept and
            // enumerated below. The collection is then disposed explicitly once all devices have
            // been read.
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBHub"))
                collection = searcher.Get();

            foreach (var device in collection)
            {
                devices.Add(new UsbDeviceInfo(
                    (string)device.GetPropertyValue("DeviceID"),
                    (string)device.GetPropertyValue("PNPDeviceID"),
                    (string)device.GetPropertyValue("Description")
                ));
            }

            // This is reached only when enumeration finishes. An exception while reading a device
            // goes to the caller, which in the constructor is the USB catch block.
            collection.Dispose();
            return devices;
        }

        /// <summary>
        /// Properties Accessor
        /// </summary>
        public override MeldatroProperties Properties
        {
            get { return properties; }
            set
            {
                // A null value is rejected. An error is logged and the previous properties are
                // kept unchanged.
                if (value != null)
                {
                    this.properties = value;
                    ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status,
                        "properties set to: " + properties?.ToString());
                    // The new value is always stored here first. It is pushed into the core only
                    // when the core exists; otherwise an error is logged and the stored value
                    // stays local.
                    if (theMeldatroCore != null)
                    {
                        theMeldatroCore.Properties = properties;
                    }
                    else
                    {
                        ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                            "LanviZa.Properties: theMeldatroCore == null");
                    }
                }
                else
                {
                    ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                       "LanviZa.Properties: value == null, leaving properies as is.");
                }
            }
        }

        /// <summary>
        /// Dedicated internal handler for relaying data events from the meldatro core to the high level application.
        /// </summary>
        /// <param name="sender">The originating object from the event</param>
        /// <param name="args">The meldatro arguments of the event</param>
        void TheMeldatroCore_TheMeldatroEventHandler(object sender, MeldatroEventArgs args)
        {
            // Data events from the core are only written as Trace1 messages. This handler never
            // raises an API event itself.
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Trace1,
                   "LanviZa.MeldatroEventArgs: " + args);
        }

        /// <summary>
        /// Handler for the meldatro core events
        /// </summary>
        /// <param name="sender"> The origin of the event.</param>
        /// <param name="args">The arguments of the event.</param>
        void TheMeldatroCore_TheMeldatroCoreEventHandler(object sender, MeldatroCoreEventArgs args)
        {
            // Each core event type maps to at most one API event type. Several core types can
            // share an API type, and any type not listed raises nothing.
            switch (args.EventType)
            {
                case MeldatroCoreEventArgs.EventTypes.CameraDisconnected:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.DeviceDisconnected));
                    break;
                case MeldatroCoreEventArgs.EventTypes.CameraReady:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.DeviceConnected));
                    break;
                // CameraNotFound and CameraCouldNotConnect fall through to the same result as
                // CameraDisconnected: a DeviceDisconnected event. Listeners cannot tell these
                // three causes apart.
                case MeldatroCoreEventArgs.EventTypes.CameraNotFound:
                case MeldatroCoreEventArgs.EventTypes.CameraCouldNotConnect:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.DeviceDisconnected));
                    break;
                case MeldatroCoreEventArgs.EventTypes.MicroDisconnected:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.MicroDisconnected));
                    break;
                // This event carries no API event of its own. When MicroInfo is present,
                // GotMicroInfo turns it into a Status event; when MicroInfo is null, nothing is
                // raised.
                case MeldatroCoreEventArgs.EventTypes.MicroRecivedInfo:
                    if (args.MicroInfo != null)
                    {
                        GotMicroInfo(args.MicroInfo);
                    }
                    break;
                case MeldatroCoreEventArgs.EventTypes.MicroReady:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.MicroConnected));
                    break;
                case MeldatroCoreEventArgs.EventTypes.EasyDriverPowerChanged:
                    // Only a value of true raises EasyDriverPowerOn. Every other value raises
                    // EasyDriverPowerOff.
                    if (args.EasyDriverPower == true)
                    {
                        OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.EasyDriverPowerOn));
                    }
                    else
                    {
                        OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.EasyDriverPowerOff));
                    }
                    break;
                case MeldatroCoreEventArgs.EventTypes.FinishedSetMicroConfigAndSaveToEeprom:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.UpdateMicroConfigAndSaveToEeprom));
                    break;
                // Only five macro types raise a start event: cassette home, well 1, well 2, eject
                // and camera capture. A null MacroCommand or any other command type raises
                // nothing.
                case MeldatroCoreEventArgs.EventTypes.StartedMacroCommand:
                    if (args.MacroCommand != null)
                    {
                        switch (args.MacroCommand.theCommand)
                        {
                            case MacroCommand.CommandTypes.Unknown:
                                break;
                            case MacroCommand.CommandTypes.SuckInCassetteThenGoHome:
                                break;
                            case MacroCommand.CommandTypes.CassetteGoHome:
                                OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.GoCassetteHome));
                                break;
                            case MacroCommand.CommandTypes.CassetteGoWell1:
                                OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.GoCassetteWell1));
                                break;
                            case MacroCommand.CommandTypes.CassetteGoWell2:
                                OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.GoCassetteWell2));
                                break;
                            case MacroCommand.CommandTypes.EjectCassette:
                                OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.GoCassetteEject));
                                break;
                            case MacroCommand.CommandTypes.CameraCaptureImages:
                                OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.GoCameraCapture));
                                break;
                            case MacroCommand.CommandTypes.PowerDown:
                                break;
                            case MacroCommand.CommandTypes.CameraGoHome:
                                break;
                            case MacroCommand.CommandTypes.CameraGoToTip:
                                break;
                        }
                    }
                    break;
                case MeldatroCoreEventArgs.EventTypes.AbortingMacroCommands:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.AbortTakeMeasurementCommand));
                    break;
                case MeldatroCoreEventArgs.EventTypes.AbortedMacroCommands:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.AbortedTakeMeasurementCommand));
                    break;
                // Cassette moves report completion only if the cassette's State matches the target
                // when this event is handled. An eject reports completion unconditionally. A
                // camera capture attaches a fresh data snapshot. Any other command type, or a null
                // MacroCommand, raises nothing.
                case MeldatroCoreEventArgs.EventTypes.FinishedMacroCommand:
                    if (args.MacroCommand != null)
                    {
                        switch (args.MacroCommand.theCommand)
                        {
                            case MacroCommand.CommandTypes.Unknown:
                                break;
                            case MacroCommand.CommandTypes.SuckInCassetteThenGoHome:
                                break;
                            case MacroCommand.CommandTypes.CassetteGoHome:
                                // For example, if CassetteGoHome finishes while TheCassette.State
                                // is still Well1, no HomeCassetteCommandDone is raised.
                                if (theMeldatroCore.TheCassette.State == MeldatroConstants.CassetteStates.Home)
                                {
                                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.HomeCassetteCommandDone));
                                }
                                break;
                            case MacroCommand.CommandTypes.CassetteGoWell1:
                                if (theMeldatroCore.TheCassette.State == MeldatroConstants.CassetteStates.Well1)
                                {
                                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.WellPlate1CassetteCommandDone));
                                }
                                break;
                            case MacroCommand.CommandTypes.CassetteGoWell2:
                                if (theMeldatroCore.TheCassette.State == MeldatroConstants.CassetteStates.Well2)
                                {
                                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.WellPlate2CassetteCommandDone));
                                }
                                break;
                            case MacroCommand.CommandTypes.EjectCassette:
                                OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.EjectCassetteCommandDone));
                                break;
                            case MacroCommand.CommandTypes.CameraCaptureImages:
                                // GetMeldatroData reads the camera's ImageList and the core's
                                // CurrentInfo as they stand at this moment, so the data reflects
                                // the state when the finish event is handled.
                                MeldatroData data = GetMeldatroData();
                                OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CaptureImageCommandDone) { Data = data });
                                break;
                            case MacroCommand.CommandTypes.PowerDown:
                                break;
                            case MacroCommand.CommandTypes.CameraGoHome:
                                break;
                            case MacroCommand.CommandTypes.CameraGoToTip:
                                break;
                        }
                    }
                    break;
                // This raises the same GoCassetteHome event as the start of a CassetteGoHome
                // macro.
                case MeldatroCoreEventArgs.EventTypes.FinishedWaitingForCassette:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.GoCassetteHome));
                    break;
                // StartedWaitingForCassette and UserInsertCassette both raise
                // CassetteResetToStart.
                case MeldatroCoreEventArgs.EventTypes.StartedWaitingForCassette:
                case MeldatroCoreEventArgs.EventTypes.UserInsertCassette:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CassetteResetToStart));
                    break;
                case MeldatroCoreEventArgs.EventTypes.CassetteDetected:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.DetectedCassette));
                    break;
                case MeldatroCoreEventArgs.EventTypes.CameraDriveStateChanged:
                    // The drive state and, below, the cassette state reach listeners only as the
                    // ToString text in Message, not as typed values.
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CameraDriveState) { Message = args.CameraDriveState.ToString() });
                    break;
                case MeldatroCoreEventArgs.EventTypes.CassetteStateChanged:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CassetteStates) { Message = args.CassetteState.ToString() });
                    break;
                case MeldatroCoreEventArgs.EventTypes.StartedWaitTimeBeforeMeasuremntInitial:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.StartWaitTimeInitial));
                    break;
                case MeldatroCoreEventArgs.EventTypes.FinishedWaitTimeBeforeMeasuremntInitial:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.FinishedWaitTimeInitial));
                    break;
                case MeldatroCoreEventArgs.EventTypes.StartedWaitTimeBeforeMeasuremntAfterMove:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.StartWaitTimeAfterMove));
                    break;
                case MeldatroCoreEventArgs.EventTypes.FinishedWaitTimeBeforeMeasuremntAfterMove:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.FinishedWaitTimeAfterMove));
                    break;
                case MeldatroCoreEventArgs.EventTypes.StartedMacroCommandCalibrateSystem:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CalibrateStarted));
                    break;
                case MeldatroCoreEventArgs.EventTypes.FinishedMacroCommandCalibrateSystem:
                    // If Well1Res or Well2Res is null, its position is reported as 0. Each
                    // position is cast to int, which truncates a fractional value toward zero, so
                    // 123.7 becomes 123. The last argument is the negation of Failed, so it is
                    // true when calibration did not fail.
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CalibrateDone) { CalibrationResult = new MeldatroCalibrationResult((int)(theMeldatroCore.theCalibrationResults.Well1Res == null ? 0 : theMeldatroCore.theCalibrationResults.Well1Res.CenterPos),
                                                                                                                                                                     (int)(theMeldatroCore.theCalibrationResults.Well2Res == null ? 0 : theMeldatroCore.theCalibrationResults.Well2Res.CenterPos),
                                                                                                                                                            (int)theMeldatroCore.theCalibrationResults.CameraRes2.CenterPos,
                                                                                                                                                                      !theMeldatroCore.theCalibrationResults.Failed)});
                    break;
                case MeldatroCoreEventArgs.EventTypes.ReadyToReceiveCommands:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.ReadyToReceiveCommands));
                    break;
                case MeldatroCoreEventArgs.EventTypes.ErrorDeviceNotReadyForTakeMeasurement:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.ErrorDeviceNotReadyForMeasurement));
                    break;
                case MeldatroCoreEventArgs.EventTypes.MicroNoisyFault:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.MaeasurementMicroNoisy));
                    break;
                case MeldatroCoreEventArgs.EventTypes.ImagesStacked:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.ImagesStacked) { Data = args.Data });
                    break;
                case MeldatroCoreEventArgs.EventTypes.ImagesStackStarting:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.ImagesStackStarting));
                    break;
                // In C#, the position of default does not affect matching.
                // FinishedMacroCommandTakeMeasurement below is still handled, and every unlisted
                // type lands here and is ignored.
                default:
                    break;
                case MeldatroCoreEventArgs.EventTypes.FinishedMacroCommandTakeMeasurement:
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.MeldatroCore));
                    break;
            }
        }

        /// <summary>
        /// The cast cfor the micro info.
        /// </summary>
        /// <param name="microInfo"> The result of the Cast.</param>
        private void GotMicroInfo(IxvoTra.Micro.MicroInfo microInfo)
        {
            // The micro info is converted to an API status. Its softwareVerison is set from the
            // core's BuildNumber before the status is raised as a Status event.
            var status = microInfo.ToMeldatroStatus();
            status.softwareVerison = theMeldatroCore.BuildNumber;
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.Status) { Status = status });
        }

        /// <summary>
        /// Gets the most recent Meldatro Data from the meldatro.
        /// </summary>
        /// <returns>Data gathered by Meldatro.</returns>
        private MeldatroData GetMeldatroData()
        {
            // The snapshot combines the core's CurrentInfo, stamped with BuildNumber, with each
            // camera image converted by ToMeldatroImage in list order and the camera's
            // focus-stacked image. It reads the core's current state and does not wait for
            // anything.
            var microscopeImages = theMeldatroCore.TheMicroscopeCamera.ImageList;
            MeldatroData toReturn = new MeldatroData();
            var microInfo = theMeldatroCore.CurrentInfo;
            toReturn.Status = microInfo.ToMeldatroStatus();
            toReturn.Status.softwareVerison = theMeldatroCore.BuildNumber;

            foreach (var microscopeImage in microscopeImages)
            {
                var meldatroImage = microscopeImage.ToMeldatroImage();
                toReturn.Images.Add(meldatroImage);
            }

            toReturn.FocusStackedImage = theMeldatroCore.TheMicroscopeCamera.FocusStackedImage;
            return toReturn;
        }

        /// <summary>
        /// Returns the cassette past the calibration, after proper measurement.
        /// </summary>
        public void ReturnCassetteToStart()
        {
            // This calls the core directly, with none of the null check that the other command
            // methods perform.
            theMeldatroCore.CassetteResetToStart();
        }

        /// <summary>
        /// Implementation of LanviZa.TakeMeasurementLoop().  Please refer to that.
        /// </summary>
        public void TakeMeasurementLoop()
        {
            if (theMeldatroCore != null)
            {
                // Passing true is the only difference from TakeMeasurement, which passes false to
                // the same core method.
                theMeldatroCore.TakeMeasurement(true);
            }
            else
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                    "LanviZa.TakeMeasurement(): theMeldatroCore == null");
            }
        }

        /// <summary>
        /// Implementation of LanviZa.TakeMeasurement().  Please refer to that.
        /// </summary>
        public override void TakeMeasurement()
        {
            if (theMeldatroCore != null)
            {
                // Passing false is the only difference from TakeMeasurementLoop.
                theMeldatroCore.TakeMeasurement(false);
            }
            else
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                    "LanviZa.TakeMeasurement(): theMeldatroCore == null");
            }
        }

        /// <summary>
        /// Implementation of LanviZa.GrabImagesAtTimes().  Please refer to that.
        /// </summary>
        public override void GrabImagesAtTimes(TimeSpan interval, int accumulationCaptureCount, int reaccumulationCaptureCount)
        {
            if (theMeldatroCore != null)
            {
                // The interval and both capture counts are passed to the core unchanged. No range
                // checks are made here.
                theMeldatroCore.GrabImagesAtTimes(interval, accumulationCaptureCount, reaccumulationCaptureCount);
            }
            else
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error, "LanviZa.GrabImagesAtTimes(): theMeldatroCore == null");
            }
        }

        /// <summary>
        /// Implementation of LanviZa.AbortTakeMeasurement().  Please refer to that.
        /// </summary>
        public override void AbortTakeMeasurement()
        {
            if (theMeldatroCore != null)
            {
                // Listeners get AbortTakeMeasurementCommand before the core starts aborting. If
                // the core then raises AbortingMacroCommands, the switch maps it to the same event
                // type, so listeners may see it a second time.
                OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.AbortTakeMeasurementCommand));
                theMeldatroCore.Abort();
            }
            else
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                    "LanviZa.CancelWaitForCassette(): theMeldatroCore == null");
            }
        }

        /// <summary>
        /// Implementation of LanviZa.CalibrateSystem().  Please refer to that.
        /// </summary>
        public override void CalibrateSystem()
        {
            if (theMeldatroCore != null)
            {
                // Calibration runs in the core. Its start and finish reach listeners as
                // CalibrateStarted and CalibrateDone through the event switch.
                theMeldatroCore.CalibrateSystem();
            }
            else
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                    "LanviZa.CalibrateSystem(): theMeldatroCore == null");
            }
        }

        /// <summary>
        /// Implementation of LanviZa.CaptureHotPixelImage().  Please refer to that.
        /// </summary>
        public override void CaptureHotPixelImage()
        {
            if (theMeldatroCore != null)
            {
                // The core performs the capture. This method only guards against a missing core.
                theMeldatroCore.CaptureHotPixelImage();
            }
            else
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                    "LanviZa.CaptureHotPixelImage(): theMeldatroCore == null");
            }
        }

        /// <summary>
        /// Implementation of LanviZa.AcceptCalibration().  Please refer to that.
        /// </summary>
        public override void AcceptCalibration()
        {
            if (theMeldatroCore != null)
            {
                // This accepts the calibration results in the core. The API raises no event for
                // it.
                theMeldatroCore.AcceptCalibrationResults();
            }
            else
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                    "LanviZa.AcceptCalibration(): theMeldatroCore == null");
            }
        }

        /// <summary>
        /// Implementation of LanviZa.HotPixelImageSave().  Please refer to that.
        /// </summary>
        public override void HotPixelImageSave(Bitmap anImage)
        {
            if (theMeldatroCore != null)
            {
                // The image is passed to the core unchanged.
                theMeldatroCore.HotPixelImageSave(anImage);
            }
            else
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                    "LanviZa.HotPixelImageSave(): theMeldatroCore == null");
            }
        }

        /// <summary>
        /// Implementation of LanviZa.HotPixelImageExists().  Please refer to that.
        /// </summary>
        public override bool HotPixelImageExists()
        {
            // This uses a static call on MeldatroCore, so it works even when no core instance
            // exists.
            return MeldatroCore.HotPixelImageExists();
        }

        /// <summary>
        /// Implementation of LanviZa.HotPixelImageLoad().  Please refer to that.
        /// </summary>
        public override Bitmap HotPixelImageLoad()
        {
            if (theMeldatroCore != null)
            {
                // If no core exists, an error is logged and null is returned. Callers must
                // therefore handle a null Bitmap.
                return theMeldatroCore.HotPixelImageLoad();
            }
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                "LanviZa.HotPixelImageLoad(): theMeldatroCore == null");
            return null;
            
        }

        /// <summary>
        /// Impelemntation of LanviZa.EjectCassette().  Please refer to that.
        /// </summary>
        public override void EjectCassette()
        {
            if (theMeldatroCore != null)
            {
                // ManualGoCassetteEject is raised before the core ejects. This separates a
                // user-requested eject from the GoCassetteEject raised when an EjectCassette macro
                // starts.
                OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.ManualGoCassetteEject));
                theMeldatroCore.EjectCassette();
            }
            else
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                    "LanviZa.EjectCassette(): theMeldatroCore == null");
            }
        }

        /// <summary>
        /// Implementation of LanviZa.Status().  Please refer to that.
        /// </summary>
        public override void Status()
        {
            if (theMeldatroCore != null)
            {
                // GetMicroStatus is raised before the request goes to the core. If the core later
                // reports MicroRecivedInfo with info attached, the switch turns it into a Status
                // event through GotMicroInfo.
                OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.GetMicroStatus));
                theMeldatroCore.RequestStatus();
            }
            else
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                    "LanviZa.Status(): theMeldatroCore == null");
            }
        }

        /// <summary>
        /// Handles a call to close.  Kills all comm.
        /// </summary>
        public override void Close()
        {
            // The shutdown order matters: banner, DisconnectComponents, core close, closing
            // banner, ComponentsDisconnected, a short pause, and finally ForceClose of the message
            // handler. Every message and event has to come before ForceClose.
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, "*************************************");
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, "Closing LanviZa");
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, "*************************************");
            // DisconnectComponents is raised before the core is closed because
            // OnMeldatroEventHandler forwards through theMeldatroCore. Once the core is closed,
            // listeners may no longer get the event.
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.DisconnectComponents));
            if (theMeldatroCore != null)
            {
                // The core's Close runs through Async.Do, so this thread can poll its completion
                // with a limit instead of blocking without end.
                var closeResult = ElbeRen.Async.Async.Do(callback: () =>
                {
                    theMeldatroCore.Close();
                });

                var counter = 0;
                var counterMax = 100;
                // The loop sleeps up to 100 times for 100 ms each, about 10 seconds in total, and
                // stops early once the close has completed.
                while (!closeResult.IsCompleted && counter < counterMax)
                {
                    System.Threading.Thread.Sleep(100);
                    counter++;
                }

                // A counter of 100 means the loop ended on the limit. The warning is logged even
                // if the close finished during the last sleep. After this, Close carries on
                // without waiting further.
                if (counter >= counterMax)
                {
                    // too long.  
                    ElbeRen.MessageHandler.Instance.RaiseMessage(
                        ElbeRen.MessageHandler.MessageEventTypes.Warning,
                        "MexisisApi.Close(): theMeldatroCore.Close(); timedout");
                }
            }
            else
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                    "LanviZa.Close(): theMeldatroCore == null");
            }
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, "*************************************");
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, "Closed LanviZa");
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Status, "*************************************");
            // This goes through OnMeldatroEventHandler to the same core object that was just
            // closed, because the field is never cleared.
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.ComponentsDisconnected));
            // let others catch up first... does not appear to make a difference!
            System.Threading.Thread.Sleep(100);
            // ForceClose comes last, so all of Close's own status messages and events are raised
            // before the message handler closes.
            ElbeRen.MessageHandler.Instance.ForceClose();
        }


        /// <summary>
        /// Event handler getter and setter
        /// </summary>
        public override event MeldatroConstants.MeldatroEventHandler TheMeldatroEventHandler
        {
            // Subscribers are stored on the core's event, not in this class. Since the constructor
            // creates the core, any subscription made after construction reaches it; without a
            // core, the handler is dropped and an error is logged.
            add
            {
                if (theMeldatroCore != null)
                {
                    theMeldatroCore.TheMeldatroEventHandler += value;
                }
                else
                {
                    ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                        "LanviZa.TheMeldatroEventHandler.add: theMeldatroCore == null");
                }
            }
            remove
            {
                if (theMeldatroCore != null)
                {
                    theMeldatroCore.TheMeldatroEventHandler -= value;
                }
                else
                {
                    ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                       "LanviZa.TheMeldatroEventHandler.remove: theMeldatroCore == null");
                }
            }
        }

        /// <summary>
        /// Implementation o Meldatro.OnMeldatroMicroEventHandler().  Please refer to that.
        /// </summary>
        /// <param name="args">The arguments for the event.</param>
        protected override void OnMeldatroEventHandler(MeldatroEventArgs args)
        {
            // ComponentsDisconnected is the only event type not traced. All others produce a
            // Trace1 line before they are forwarded.
            if (args.EventType != MeldatroConstants.EventTypes.ComponentsDisconnected)
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Trace1,
                    "API Raising MeldatroEvent: " + args);
            }
            if (theMeldatroCore != null)
            {
                // Every API event, including those translated in the switch above, goes into the
                // core object. That object also holds the subscribers added through
                // TheMeldatroEventHandler.
                theMeldatroCore.OnMeldatroEventHandler(args);
            }
            else
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error,
                    "LanviZa.OnMeldatroMicroEventHandler(" + args + "): theMeldatroCore == null");
            }
        }

        /// <summary>
        /// Implementation of IDisposable.Dispose().  Please refer to that.
        /// </summary>
        public override void Dispose()
        {
            // This disposes only the core. It does not run Close's shutdown sequence, raise the
            // disconnect events, or force-close the message handler.
            if (theMeldatroCore != null)
            {
                theMeldatroCore.Dispose();
            }
        }
    }
}
