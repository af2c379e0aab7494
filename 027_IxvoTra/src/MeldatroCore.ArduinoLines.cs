/*
 * Turns text lines from the microcontroller into state changes and events on MeldatroCore. It also
 * copies the two stepper motors' step delays from a received MicroInfo. SetupAsciiLineBuffer
 * clears the line buffer, registers ProcessDataLine as the handler for each finished line, and
 * starts the buffer. ProcessDataLine tests each line against a series of prefixes, updates
 * steppers, end-switch records, flags or the collected info, and raises a MeldatroCoreEventArgs
 * event. When a reply answers the ArduinoCommand held in currentlyExcutingCommand,
 * NotifyCommandFinished sets two wait handles so whatever waits on that command can go on; other
 * replies are reported as manual events or dropped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;


using ElbeRen;
using IxvoTra.Camera;
using IxvoTra.Commands;
using IxvoTra.Micro;
using LanviZa;
using System.Xml.Serialization;

using IxvoTra.Threading;
using FFTWSharp;
using ImageProcessing;

using GuiTools;


namespace IxvoTra
{
    public partial class MeldatroCore : IDisposable
    {
        /// <summary>
        /// Copies the step delays from the received info into both motor objects: the camera
        /// stepper takes LinActStepDelayUs and the cassette stepper takes StepperStepDelayUs. The
        /// two halves are checked separately, so a missing cassette stepper still lets the camera
        /// half run and raise StepperCameraReady. A null arduinoInfo skips both halves and only
        /// logs a debug message.
        /// </summary>
        private void ConfigureStepper(MicroInfo arduinoInfo)
        {
            // configure camera stepper:
            if (cameraStepper != null && arduinoInfo != null)
            {
                cameraStepper.StepDelayUs = arduinoInfo.LinActStepDelayUs;
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "cameraStepper.StepDelayUs set to: " + cameraStepper.StepDelayUs);


                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "ConfigureStepper: " + cameraStepper?.ToString());

                // The ready event is raised after the delay has been assigned, so a listener
                // reading StepDelayUs sees the configured value.
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StepperCameraReady));
            } else
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "Problems configuring stepper: cameraStepper: " + cameraStepper?.ToString() + " arduinoInfo" + arduinoInfo);




            // configure cassette stepper:

            if (cassetteStepper != null && arduinoInfo != null)
            {
                // The cassette takes the general stepper delay field, not the linear-actuator
                // field used for the camera above.
                cassetteStepper.StepDelayUs = arduinoInfo.StepperStepDelayUs;
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "cassetteStepper.StepDelayUs set to: " + cassetteStepper.StepDelayUs);


                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "ConfigureStepper: " + cassetteStepper?.ToString());

                // Raised only when this half succeeded; the camera event above is independent of
                // it.
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StepperCassetteReady));
            } else
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "Problems configuring stepper: cassetteStepper: " + cassetteStepper?.ToString() + " arduinoInfo" + arduinoInfo);


        }

        /// <summary>
        /// Prepares the buffer that assembles serial input into lines. Clear runs first, then
        /// ProcessDataLine is attached as the per-line callback, and only then is the buffer
        /// started.
        /// </summary>
        private void SetupAsciiLineBuffer()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "Resetting ascii line buffer for serial communications.");
            asciiLines.Clear();
            // ProcessDataLine casts every delivered object to string, so the buffer has to deliver
            // strings.
            asciiLines.SetProcessObjectCallBack(ProcessDataLine);
            asciiLines.Start();
        }


        /// <summary>
        /// Logs each outgoing command at debug level and passes the text unchanged to
        /// theMicro.SendData. Replies to it come back line by line through ProcessDataLine.
        /// </summary>
        private void SendStringToArduino(string commandString)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "Sending: " + commandString);
            theMicro.SendData(commandString);
        }



        /// <summary>
        /// Dispatches one received line. Lines of at most three characters are read as compact I/O
        /// readings. Longer lines are tested in turn against known prefixes, and the first match
        /// handles the line and returns. A longer line that matches no prefix is logged and then
        /// checked for the info marker. A short line that matches nothing is dropped without
        /// logging.
        /// </summary>
        private void ProcessDataLine(object anobject)
        {
            // A null object is logged and ignored rather than cast, which would otherwise give a
            // null line and fail at the first Length access.
            if ( anobject == null) {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "ProcessDataLine: anobject == null" );
                return; 
            }
            // A non-string object would throw here; the line buffer is the only source wired up.
            string theLine = (string) anobject;

            // Stays null unless the executing command is an ArduinoCommand. Every reply check
            // below that compares TheCommand therefore fails while no command, or a command of
            // another kind, is running. That is how replies end up as manual events or get
            // ignored.
            ArduinoCommand currentlyExecutingArduinoCommand = null;

            if (currentlyExcutingCommand is ArduinoCommand)
                currentlyExecutingArduinoCommand = (ArduinoCommand)currentlyExcutingCommand;


            int intValue = -1;
            // Short form: a letter S or L followed by at most two hex digits, parsed with the
            // provider field. Example: 'S1F' loses the 'S', '1F' parses as 31, and
            // IoReadingCassette is raised with IoReading 31. 'L0A' gives IoReadingCamera with 10.
            // A bare 'S' leaves an empty string, the parse fails, and nothing is raised.
            if (theLine.Length <= 3)
            {
                if (theLine.StartsWith("S") && Int32.TryParse(theLine.Remove(0, 1), NumberStyles.HexNumber, provider, out intValue))
                {
                    OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.IoReadingCassette) { IoReading = intValue });
                    return;
                }
                if (theLine.StartsWith("L") && Int32.TryParse(theLine.Remove(0, 1), NumberStyles.HexNumber, provider, out intValue))
                {
                    OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.IoReadingCamera) { IoReading = intValue });
                    return;
                }
            }
            else  // more than 3 chars
            {
                // An emergency stop is only forwarded as an event; it neither clears the current
                // command nor releases waiters.
                if (theLine.StartsWith("Emergency Stop"))
                {
                    OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.EmergencyStop));
                    return;
                }

                // Format 'ManualGoS: <n>'. Splitting on spaces must give exactly two parts, so a
                // double space or trailing words drop the line. Trim removes a trailing carriage
                // return from the number. A positive n sets the cassette direction to clockwise,
                // and zero or a negative n sets counter-clockwise. Example: 'ManualGoS: -1' gives
                // CounterClockwise, sets the flag and raises StartedManualGoCassette with Steps
                // -1.
                if (theLine.StartsWith("ManualGoS: "))
                {
                    string[] splits = theLine.Split(' ');
                    if (splits.Length == 2)
                    {
                        string parseStr = splits[1].Trim();
                        int dir = -1;
                        if (Int32.TryParse(parseStr, out dir))
                        {
                            cassetteStepper.CurrentDirection = dir > 0 ? StepperMotor.Directions.Clockwise : StepperMotor.Directions.CounterClockwise;
                            // This flag is read and cleared by the next 'Finished GO' that arrives
                            // while no command is executing.
                            StartedManualGoCassette = true;
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedManualGoCassette) { Steps = dir });
                            return;
                        }
                    }
                    // A malformed line with this prefix is swallowed here, as in the blocks below,
                    // and never reaches the generic debug logging further down.
                    return;
                }
                if (theLine.StartsWith("Power: "))
                {
                    string[] splits = theLine.Split(' ');
                    if (splits.Length == 2)
                    {
                        string parseStr = splits[1].Trim();
                        int pwr = -1;
                        if (Int32.TryParse(parseStr, out pwr))
                        {
                            // Any positive value counts as powered, and zero or a negative value
                            // as unpowered. The result is stored in easyDriverPower and also sent
                            // with the event.
                            easyDriverPower = pwr > 0 ? true : false;
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.EasyDriverPowerChanged) { EasyDriverPower = pwr > 0 });
                            return;
                        }
                    }
                    return;
                }

                // End-switch state reports carry a raw integer that is forwarded unchanged as
                // SwitchValue; this block and the next two give it no meaning of their own.
                if (theLine.StartsWith("End1Stepper: "))
                {
                    string[] splits = theLine.Split(' ');
                    if (splits.Length == 2)
                    {
                        string parseStr = splits[1].Trim();
                        int switchValue = -1;
                        if (Int32.TryParse(parseStr, out switchValue))
                        {
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.EndSwitch1StepperChanged) { SwitchValue = switchValue });
                            return;
                        }
                    }
                    return;
                }

                if (theLine.StartsWith("End2: "))
                {
                    string[] splits = theLine.Split(' ');
                    if (splits.Length == 2)
                    {
                        string parseStr = splits[1].Trim();
                        int switchValue = -1;
                        if (Int32.TryParse(parseStr, out switchValue))
                        {
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.EndSwitch2) { SwitchValue = switchValue });
                            return;
                        }
                    }
                    return;
                }

                if (theLine.StartsWith("End3LinAct: "))
                {
                    string[] splits = theLine.Split(' ');
                    if (splits.Length == 2)
                    {
                        string parseStr = splits[1].Trim();
                        int switchValue = -1;
                        if (Int32.TryParse(parseStr, out switchValue))
                        {
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.EndSwitch3LinActChanged) { SwitchValue = switchValue });
                            return;
                        }
                    }
                    return;
                }


                // Records that the cassette home switch was hit and at which step count. Example:
                // 'HitEndSwitchS: 2400' stores Hit true with HitValue 2400. The record lives only
                // until the next 'Finished GO', which reads it to decide whether homing succeeded
                // and then clears it.
                if (theLine.StartsWith("HitEndSwitchS: "))
                {
                    string[] splits = theLine.Split(' ');
                    if (splits.Length == 2)
                    {
                        string parseStr = splits[1].Trim();
                        int steps = -1;
                        if (Int32.TryParse(parseStr, out steps))
                        {
                            cassetteHomeSwitch = new EndSwitchStatus(EndSwitchStatus.EndSwitchTypes.CassetteHome) { Hit = true, HitValue = steps };
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.HitEndSwitch1Stepper) { Steps = steps });
                            return;
                        }
                    }
                    return;
                }

                // Same handling for the camera's lower end switch. The record goes into
                // cameraEndSwitch, and the event raised is HitEndSwitch3LinActChanged with the
                // step count as Steps.
                if (theLine.StartsWith("HitEndSwitchL: "))
                {
                    string[] splits = theLine.Split(' ');
                    if (splits.Length == 2)
                    {
                        string parseStr = splits[1].Trim();
                        int steps = -1;
                        if (Int32.TryParse(parseStr, out steps))
                        {
                            cameraEndSwitch = new EndSwitchStatus(EndSwitchStatus.EndSwitchTypes.CameraLowerEnd) { Hit = true, HitValue = steps };
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.HitEndSwitch3LinActChanged) { Steps = steps });
                            return;
                        }
                    }
                    return;
                }


                // Same parsing and direction rule as the cassette manual move above, applied to
                // the camera stepper and its own flag and event.
                if (theLine.StartsWith("ManualGoL: "))
                {
                    string[] splits = theLine.Split(' ');
                    if (splits.Length == 2)
                    {
                        string parseStr = splits[1].Trim();
                        int dir = -1;
                        if (Int32.TryParse(parseStr, out dir))
                        {
                            cameraStepper.CurrentDirection = dir > 0 ? StepperMotor.Directions.Clockwise : StepperMotor.Directions.CounterClockwise;
                            StartedManualGoCamera = true;
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedManualGoCamera) { Steps = dir });
                            return;
                        }
                    }
                    return;
                }

                // Completion of a move. With no command executing, the camera flag is checked
                // before the cassette flag. If both were set, only the camera flag is cleared now,
                // and the cassette flag waits for the next completion. With a command executing,
                // its ArduinoCommand type selects the finished event and waiters are released. A
                // non-Arduino command matches none of the branches, so only the switch records are
                // cleared.
                if (theLine.StartsWith("Finished GO"))
                {
                    if (currentlyExcutingCommand == null)  // no command from Meldatro, must be manual:
                    {
                        if (StartedManualGoCamera)
                        {
                            StartedManualGoCamera = false;
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedManualGoCamera));
                        }
                        else
                            if (StartedManualGoCassette)
                        {
                            StartedManualGoCassette = false;
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedManualGoCassette));
                        }
                        else
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedUnspecificGoCommand));

                    }
                    else                                   // command, not a manual command
                    {
                        // Relative and absolute camera moves share one completion event.
                        if (currentlyExecutingArduinoCommand  != null && 
                            (currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.GoStepsCamera ||
                             currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.GoStepsCameraAbsolute))
                        {
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedGoCameraCommand));
                            NotifyCommandFinished();
                        }
                        else
                        if (currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.GoStepsCassette)
                        {
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedGoCassetteCommand));
                            NotifyCommandFinished();
                        }
                        else
                        if (currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.GoHomeStepsCamera)
                        {
                            // The camera drive is marked Homed only when three things hold: a
                            // macro is running, it is CameraGoHome, and a HitEndSwitchL line
                            // arrived since the last completion. Example: 'HitEndSwitchL: 1520'
                            // followed by 'Finished GO' during that macro sets Homed. A 'Finished
                            // GO' without the hit line leaves the state as it was but still
                            // finishes the command.
                            if (macroCommandRunning && CurrentlyExecutingMacroCommand != null &&
                                CurrentlyExecutingMacroCommand.theCommand == MacroCommand.CommandTypes.CameraGoHome && cameraEndSwitch != null && cameraEndSwitch.Hit)
                            {
                                TheCameraDrive.State = MeldatroConstants.CameraDriveStates.Homed;
                            }
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedGoHomeCameraCommand) { EndSwitch = cameraEndSwitch });
                            NotifyCommandFinished();
                        }
                        else
                        if (currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.GoHomeStepsCassette)
                        {
                            // Both SuckInCassetteThenGoHome and CassetteGoHome count as homing
                            // macros. The cassette becomes Homed only if the home switch was
                            // reported hit during this move.
                            if (macroCommandRunning && CurrentlyExecutingMacroCommand != null)
                            {
                                if ((CurrentlyExecutingMacroCommand.theCommand == MacroCommand.CommandTypes.SuckInCassetteThenGoHome ||
                                     CurrentlyExecutingMacroCommand.theCommand == MacroCommand.CommandTypes.CassetteGoHome) &&
                                     cassetteHomeSwitch != null && cassetteHomeSwitch.Hit)
                                {
                                    TheCassette.State = MeldatroConstants.CassetteStates.Homed;
                                }
                            }
                                // The event carries the switch record, which is null when no hit
                                // was reported for this move.
                                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedGoHomeCassetteCommand) { EndSwitch = cassetteHomeSwitch });
                            NotifyCommandFinished();
                        }
                    }
                    // Both records are cleared after every completion, including manual and
                    // unmatched ones, so a hit seen during one move is never credited to the next.
                    cassetteHomeSwitch = null;
                    cameraEndSwitch = null;
                    return;
                }



                // Removing the marker leaves the number. Example: 'Delay set to [us] 800' leaves '
                // 800', which parses to 800 because default integer parsing allows surrounding
                // whitespace. The value goes to whichever stepper the executing delay command
                // addresses. If neither delay command is running, the reply is ignored and nothing
                // is signalled.
                if (theLine.StartsWith("Delay set to [us]"))
                {
                    int usValue;
                    if (Int32.TryParse(theLine.Replace("Delay set to [us]", ""), out usValue))
                    {
                        if (currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.SetDelayUsCamera)
                        {
                            // The local motor object is updated only after the micro has confirmed
                            // the new delay.
                            cameraStepper.StepDelayUs = usValue;
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedSetDelayCameraCommand));
                            NotifyCommandFinished();
                            return;
                        }
                        else if (currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.SetDelayUsCassette)
                        {
                            cassetteStepper.StepDelayUs = usValue;
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedSetDelayCassetteCommand));
                            NotifyCommandFinished();
                            return;
                        }
                    }
                    return;
                }

                // Sleep-after-go and sleep replies count only when they answer the matching
                // command. Otherwise, or if the number fails to parse, they are dropped with no
                // manual event, unlike the LED replies further down. A positive value means true.
                if (theLine.StartsWith("SsleepAfterGo: "))
                {
                    int boolValue;
                    if (Int32.TryParse(theLine.Replace("SsleepAfterGo: ", ""), out boolValue) && currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.SleepAfterGoCassette)
                    {
                        cassetteStepper.SleepAfterGo = boolValue > 0;
                        OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedSleepAfterGoCassette));
                        NotifyCommandFinished();
                        return;
                    }
                    return;
                }

                if (theLine.StartsWith("LsleepAfterGo: "))
                {
                    int boolValue;
                    if (Int32.TryParse(theLine.Replace("LsleepAfterGo: ", ""), out boolValue) && currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.SleepAfterGoCamera)
                    {
                        // Camera counterpart of the cassette sleep-after-go reply above.
                        cameraStepper.SleepAfterGo = boolValue > 0;
                        OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedSleepAfterGoCamera));
                        NotifyCommandFinished();
                        return;
                    }
                    return;
                }

                if (theLine.StartsWith("SleepMotorL: "))
                {
                    int boolValue;
                    if (Int32.TryParse(theLine.Replace("SleepMotorL: ", ""), out boolValue) && currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.SleepCamera)
                    {
                        // Sleeping mirrors the micro's reported sleep state for the camera motor;
                        // the cassette block below does the same for its motor.
                        cameraStepper.Sleeping = boolValue > 0;
                        OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedSleepCamera));
                        NotifyCommandFinished();
                        return;
                    }
                    return;
                }

                if (theLine.StartsWith("SleepMotorS: "))
                {
                    int boolValue;
                    if (Int32.TryParse(theLine.Replace("SleepMotorS: ", ""), out boolValue) && currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.SleepCassette)
                    {
                        cassetteStepper.Sleeping = boolValue > 0;
                        OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedSleepCassette));
                        NotifyCommandFinished();
                        return;
                    }
                    return;
                }

                // An LED reply finishes the command when the matching LED command is executing. At
                // any other time, including while an unrelated command runs, it raises the manual
                // event and releases no waiter. The ': ' after the name keeps this prefix from
                // matching 'StatusLedGreen: ' and the other colour replies.
                if (theLine.StartsWith("StatusLed: "))
                {
                    int boolValue;
                    if (Int32.TryParse(theLine.Replace("StatusLed: ", ""), out boolValue))
                    {
                        if (currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.SetStatusLedGreen)
                        {
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedSetStatusLed) { LedValue = boolValue });
                            NotifyCommandFinished();
                            return;
                        }
                        else
                        {
                            // manual command
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.ManualSetStatusLed) { LedValue = boolValue });
                            return;
                        }

                    }
                    return;
                }

                // The value is forwarded as LedValue without any range check, in this block and
                // the colour blocks below.
                if (theLine.StartsWith("StatusLedGreen: "))
                {
                    int boolValue;
                    if (Int32.TryParse(theLine.Replace("StatusLedGreen: ", ""), out boolValue))
                    {
                        if (currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.SetStatusLedBlue)
                        {
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedSetStatusLedGreen) { LedValue = boolValue });
                            NotifyCommandFinished();
                            return;
                        }
                        else
                        {
                            // manual command
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.ManualSetStatusLedGreen) { LedValue = boolValue });
                            return;
                        }

                    }
                    return;
                }


                if (theLine.StartsWith("StatusLedBlue: "))
                {
                    int boolValue;
                    if (Int32.TryParse(theLine.Replace("StatusLedBlue: ", ""), out boolValue))
                    {
                        if (currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.SetStatusLedBlue)
                        {
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedSetStatusLedGreen) { LedValue = boolValue });
                            NotifyCommandFinished();
                            return;
                        }
                        else
                        {
                            // manual command
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.ManualSetStatusLedGreen) { LedValue = boolValue });
                            return;
                        }

                    }
                    return;
                }

                if (theLine.StartsWith("StatusLedRed: "))
                {
                    int boolValue;
                    if (Int32.TryParse(theLine.Replace("StatusLedRed: ", ""), out boolValue))
                    {
                        if (currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.SetStatusLedRed)
                        {
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedSetStatusLedRed) { LedValue = boolValue });
                            NotifyCommandFinished();
                            return;
                        }
                        else
                        {
                            // manual command
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.ManualSetStatusLedRed) { LedValue = boolValue });
                            return;
                        }

                    }
                    return;
                }


                // Illumination LED replies follow the same finish-or-manual split as the status
                // LED replies.
                if (theLine.StartsWith("IllLed: "))
                {
                    int boolValue;
                    if (Int32.TryParse(theLine.Replace("IllLed: ", ""), out boolValue))
                    {
                        if (currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.SetIlluminationLed)
                        {
                        OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedSetIlluminationLed) { LedValue = boolValue });
                        NotifyCommandFinished();
                        return;
                        } else
                        {
                            // manual command
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.ManualSetIlluminationLed) { LedValue = boolValue });
                            return;
                        }

                    }
                    return;
                }



                // The whole line is parsed before the command check, but the result is kept only
                // while SetMicroConfigAndSaveToEeprom is executing. CurrentInfo receives it only
                // if info has already been received, while the event carries it either way.
                if (theLine.StartsWith("Saving config to EEPROM: Config: Magic: "))
                {
                    MircoEepromConfig mec = MircoEepromConfig.ParseFromMicroString(theLine);
                    if (currentlyExecutingArduinoCommand != null && currentlyExecutingArduinoCommand.TheCommand == ArduinoCommand.ArduinoCommandset.SetMicroConfigAndSaveToEeprom)
                    {
                        if (CurrentInfo != null)
                        {
                         CurrentInfo.MircoEepromConfig = mec;
                        }

                        OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedSetMicroConfigAndSaveToEeprom) { MircoEepromConfig = mec });
                            NotifyCommandFinished();
                            return;
                    }
                    return;
                }


                // A restart report is shown as an important message and raised as MicroDidReset.
                // No waiter is released here.
                if (theLine.StartsWith("Comt: Micro started: "))
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ImportantMessage, "The micro controller restarted. This should not happen.");
                    OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.MicroDidReset));
                    return;
                }




                // Reached only by lines longer than three characters that matched no prefix above,
                // so info lines are logged here too before being collected.
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "Dataline received: " + theLine.Trim());

                // handle info:
                if (theLine.StartsWith(ArduinoInfoMarker))
                {
                    // Info arrives over several marker lines, and partialInfo collects them across
                    // calls. A new MicroInfo is started only when none is pending, and it takes
                    // the camera type if a camera object exists.
                    if (partialInfo == null)
                    {
                        partialInfo = new MicroInfo();
                        if (TheMicroscopeCamera != null)
                        {
                            partialInfo.CameraType = TheMicroscopeCamera.CameraType;
                        }
                    }
                    partialInfo.AddDataLine(theLine);
                    // Until AddDataLine reports the info complete, each marker line only adds to
                    // partialInfo and nothing is raised.
                    if (partialInfo.IsComplete)
                    {
                        // CurrentInfo and partialInfo refer to the same object here, so the
                        // timestamp also appears on the instance sent with the event.
                        CurrentInfo = partialInfo;
                        CurrentInfo.Time = DateTime.Now;
                        OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.MicroRecivedInfo) { MicroInfo = partialInfo });
                        // Resetting here makes the next marker line start a fresh record instead
                        // of adding to a finished one.
                        partialInfo = null;
                        // Receiving complete info also counts as the end of the current command
                        // and releases its waiters.
                        NotifyCommandFinished();

                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Releases whatever waits on the current command by setting commandFinishedWait and then
        /// commandWaitingFinish. The 50 ms pause comes first and also holds up the caller, which
        /// for replies is ProcessDataLine running as the line callback.
        /// </summary>
        private void NotifyCommandFinished()
        {
            Thread.Sleep(50);
            commandFinishedWait.Set();
            commandWaitingFinish.Set();
        }
    }
}
