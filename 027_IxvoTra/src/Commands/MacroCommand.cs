/*
 * Assembles macros: ordered lists of CommandBase steps that together carry out one device action.
 * The steps mix ArduinoCommand objects from MeldatroCore's static factory methods with
 * ProgramCommand objects for pauses, image capture and bookkeeping such as recording zero
 * locations. The static GetMacro methods read the passed MeldatroCore's state (cassette state,
 * whether positions are known, stored EEPROM configuration, properties and hardware version) to
 * decide whether a macro can be built and what step counts it uses. When a precondition fails they
 * raise an error through MessageHandler and return null, so callers must check the result. Each
 * factory tags its macro with a CommandTypes value, and the list order, read through TheCommands,
 * is the order the steps are laid out to run.
 */
using System;
using System.Collections.Generic;

using ElbeRen;

using ImageProcessing;

using System.Drawing.Imaging;
using IxvoTra.Camera;

namespace IxvoTra.Commands
{
    /// <summary>
    /// A macro is a list of CommandBase steps plus a CommandTypes tag. Instances come from the
    /// static factories below, which fill the private list directly; the public constructor alone
    /// gives an empty macro tagged Unknown.
    /// </summary>
    public class MacroCommand
    {
        private bool hasBeenSend;

        private readonly List<CommandBase> theCommands = new List<CommandBase>();

        /// <summary>
        /// The core passed at construction, kept with the macro; the factories also hand the same
        /// core to every ProgramCommand they create.
        /// </summary>
        private MeldatroCore theMeldatroCore;

        private bool excutionHasFinished;

        internal bool Aborted;

        /// <summary>
        /// Set by every factory right after construction; ToString prints it, and it stays Unknown
        /// if a macro is built through the constructor alone.
        /// </summary>
        internal CommandTypes theCommand;

        /// <summary>
        /// Several factories share a tag, so the tag alone does not identify the builder: both
        /// GetMacroCameraGrabImage and GetMacroCameraGrabImageNoStreaming use CameraGrabImage, and
        /// both ChangeMediaType overloads use ChangeMediaType.
        /// </summary>
        public enum CommandTypes
        {
            Unknown,
            CassetteGoHome,
            CassetteGoWell1,
            CassetteGoWell2,
            SuckInCassetteThenGoHome,
            PowerDown,
            EjectCassette,
            CameraGoHome,
            CameraGoToTip,
            CameraCaptureImages,
            Wait,
            StatusLedGreen,
            IllumLed,
            CameraStartStreaming,
            CameraStopStreaming,
            CassetteGoToPosition,
            CameraGrabImage,
            CameraGoToPosition,
            ChangeMediaType,
            StatusLedBlue,
            CameraGrabImageFast,
            StatusLedRed
        }



        public MacroCommand(MeldatroCore theMeldatroCore)
        {
            this.theMeldatroCore = theMeldatroCore;
        }

        /// <summary>
        /// Returns the macro's own list rather than a copy, so anything a caller adds, removes or
        /// reorders changes the macro itself.
        /// </summary>
        public List<CommandBase> TheCommands
        {
            get
            {
                return theCommands;
            }
        }

        /// <summary>
        /// Builds the load sequence and refuses, returning null after an error message, unless the
        /// cassette state is Removed. The cassette drive is first set to sleep, then a
        /// WaitForCassette step holds the sequence, and only after that wait are the drive woken,
        /// its sleep-after-move switched off, a clockwise home move of CassetteHomeSteps issued and
        /// the zero location recorded.
        /// </summary>
        public static MacroCommand GetMacroSuckInCassetteThenGoHome(MeldatroCore theMeldatroCore)
        {
            if (theMeldatroCore.TheCassette.State != LanviZa.MeldatroConstants.CassetteStates.Removed)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.Error, "GetMacroCassetteGoHome: The cassette needs to be removed first.");
                return null;
            }

            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.SuckInCassetteThenGoHome;
            

            // Putting the cassette drive to sleep comes before the wait step in the list, so the
            // drive stays asleep throughout the wait and is woken only by the steps that follow
            // it.
            ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandSleepCassette(true);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            ProgramCommand theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.WaitForCassette,
                theMeldatroCore
                );
            theMacroCommand.theCommands.Add(theProgramCommand);


            // wake the cassette motor drive
            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepCassette(false);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            // Turning off sleep-after-move keeps the drive awake once the home move ends, which
            // the following steps rely on before the zero location is set.
            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepAfterGoCassette(false);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            theArduinoCommand = MeldatroCore.GetArduinoCommandCassetteGoHome(StepperMotor.Directions.Clockwise, Cassette.CassetteHomeSteps);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            // Recording the zero location sits after the home move, so it is taken relative to the
            // homed position; the go-to-position and well factories refuse to build until the
            // cassette reports a known position.
            theProgramCommand = new
             ProgramCommand(
           ProgramCommand.ProgramCommandTypes.SetCassetteZeroLoctaion,
           theMeldatroCore
           );

            theMacroCommand.theCommands.Add(theProgramCommand);
            return theMacroCommand;
        }


        /// <summary>
        /// Single-step macro: one ArduinoCommand sets the illumination LED to aLedValue, which is
        /// passed through without a range check here.
        /// </summary>
        public static MacroCommand GetMacroIlluminationLed(MeldatroCore theMeldatroCore, int aLedValue)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.IllumLed;
            ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandSetIlluminationLed(aLedValue);
            theMacroCommand.theCommands.Add(theArduinoCommand);
            return theMacroCommand;
        }

        /// <summary>
        /// Single-step macro that switches the green status LED on or off; the blue and red
        /// versions below follow the same pattern with their own tag and command.
        /// </summary>
        public static MacroCommand GetMacroStatusLedGreen(MeldatroCore theMeldatroCore, bool aStatusValue)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.StatusLedGreen;
            ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandSetStatusLedGreen(aStatusValue);
            theMacroCommand.theCommands.Add(theArduinoCommand);
            return theMacroCommand;
        }


         public static MacroCommand GetMacroStatusLedBlue(MeldatroCore theMeldatroCore, bool aStatusValue)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.StatusLedBlue;
            ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandSetStatusLedBlue(aStatusValue);
            theMacroCommand.theCommands.Add(theArduinoCommand);
            return theMacroCommand;
        }


        
     public static MacroCommand GetMacroStatusLedRed(MeldatroCore theMeldatroCore, bool aStatusValue)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.StatusLedRed;
            ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandSetStatusLedRed(aStatusValue);
            theMacroCommand.theCommands.Add(theArduinoCommand);
            return theMacroCommand;
        }

        /// <summary>
        /// Shutdown sequence. It puts both drives to sleep now and after their next move, sets the
        /// illumination LED to 0, and switches the green and red status LEDs off. No precondition
        /// is checked, so it always returns a macro.
        /// </summary>
        public static MacroCommand GetMacroPowerDown(MeldatroCore theMeldatroCore)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.PowerDown;
            ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandSleepCassette(true);
            theMacroCommand.theCommands.Add(theArduinoCommand);
            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepAfterGoCassette(true);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepCamera(true);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepAfterGoCamera(true);
            theMacroCommand.theCommands.Add(theArduinoCommand);


            theArduinoCommand = MeldatroCore.GetArduinoCommandSetIlluminationLed(0);
            theMacroCommand.theCommands.Add(theArduinoCommand);


            theArduinoCommand = MeldatroCore.GetArduinoCommandSetStatusLedGreen(false);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            theArduinoCommand = MeldatroCore.GetArduinoCommandSetStatusLedRed(false);
            theMacroCommand.theCommands.Add(theArduinoCommand);



            // The blue status LED is switched off only when the hardware is not VersionOne, so a
            // VersionOne power-down has seven steps and any other version has eight.
            if (theMeldatroCore.HardwareVersion != MeldatroCore.HardwareVersions.VersionOne)
            {
                theArduinoCommand = MeldatroCore.GetArduinoCommandSetStatusLedBlue(false);
                theMacroCommand.theCommands.Add(theArduinoCommand);
            }



            return theMacroCommand;
        }

        /// <summary>
        /// Same Removed-state precondition as the load sequence, but without the sleep and
        /// WaitForCassette steps. The cassette drive is woken, the home move of CassetteHomeSteps
        /// is issued and the zero location is recorded.
        /// </summary>
        public static MacroCommand GetMacroCassetteGoHome(MeldatroCore theMeldatroCore)
        {
            if (theMeldatroCore.TheCassette.State != LanviZa.MeldatroConstants.CassetteStates.Removed)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.Error, "GetMacroCassetteGoHome: The cassette needs to be removed first.");
                return null;
            }

            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.CassetteGoHome;

            ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandSleepAfterGoCassette(false);
            theMacroCommand.theCommands.Add(theArduinoCommand);
            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepCassette(false);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            theArduinoCommand = MeldatroCore.GetArduinoCommandCassetteGoHome(StepperMotor.Directions.Clockwise, Cassette.CassetteHomeSteps);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            ProgramCommand theProgramCommand = new
             ProgramCommand(
           ProgramCommand.ProgramCommandTypes.SetCassetteZeroLoctaion,
           theMeldatroCore
           );

           theMacroCommand.theCommands.Add(theProgramCommand);
            return theMacroCommand;
        }




        /// <summary>
        /// Converts an absolute target into a relative count and delegates to
        /// GetMacroCassetteGoSteps. Requires a known cassette position and returns null with an
        /// error otherwise. For example, a target of 5000 from a current position of 3200 gives
        /// 1800 steps.
        /// </summary>
        public static MacroCommand GetMacroCassetteGoToPosition(MeldatroCore theMeldatroCore, int aAbsPosition)
        {

            if (!theMeldatroCore.TheCassette.IsPositionKnown())
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.Error, "GetMacroCassetteGoToPosition: The cassette needs to be homed first for the position to be known.");
                return null;
            }
            else
            {

                int currentAbsoulte = (int)theMeldatroCore.TheCassette.CurrentAbsoluteMicroPosition;

                // A target below the current position gives a negative count, which
                // GetMacroCassetteGoSteps rejects on VersionOne hardware, so this method can also
                // return null through that call.
                int stepsToGo = aAbsPosition - currentAbsoulte;

                return GetMacroCassetteGoSteps(theMeldatroCore, stepsToGo);
            }
        }

        /// <summary>
        /// Single-step move of stepsToGo cassette steps. On VersionOne a negative count is refused
        /// with an error and null. On other versions a negative count is passed on unchanged with
        /// the Clockwise direction; no direction flip happens here, unlike the camera position
        /// factories. No wake commands are added before the move, unlike the well and eject macros.
        /// </summary>
        public static MacroCommand GetMacroCassetteGoSteps(MeldatroCore theMeldatroCore, int stepsToGo)
        {

            if ((theMeldatroCore.HardwareVersion == MeldatroCore.HardwareVersions.VersionOne) && (stepsToGo < 0))
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.Error, "GetMacroCassetteGoToPosition: The cassette is not allowed to move backward.");
                return null;
            }
            else
            {
                MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
                theMacroCommand.theCommand = CommandTypes.CassetteGoToPosition;

                ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandGoCassette(StepperMotor.Directions.Clockwise, stepsToGo);
                theMacroCommand.theCommands.Add(theArduinoCommand);
                return theMacroCommand;
            }
        }



        public static MacroCommand GetMacroCassetteGoWell1(MeldatroCore theMeldatroCore)
        {

            // int.MinValue in MicroStepsWell1 marks a well position that has not been stored, and
            // it is treated the same as missing info or a missing EEPROM configuration. These
            // checks come before the position check, so a missing well position is reported first.
            if (theMeldatroCore.CurrentInfo == null || theMeldatroCore.CurrentInfo.MircoEepromConfig == null ||
                theMeldatroCore.CurrentInfo.MircoEepromConfig.MicroStepsWell1 == int.MinValue)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.Error, "GetMacroCassetteGoWell1: There is no information about the well1 position.");
                return null;
            }
            else if (!theMeldatroCore.TheCassette.IsPositionKnown())
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.Error, "GetMacroCassetteGoWell1: The cassette needs to be homed first for the position to be known.");
                return null;
            }
            else
            {


                // For example, with well 1 stored at 12000 and the cassette at 3000, the move is
                // 9000 steps. From 13000 the count would be -1000 and the macro is refused.
                int well1_Abs = theMeldatroCore.CurrentInfo.MircoEepromConfig.MicroStepsWell1;
                int currentAbsoulte = (int)theMeldatroCore.TheCassette.CurrentAbsoluteMicroPosition;

                int stepsToGo = well1_Abs - currentAbsoulte;

                // Backward moves are refused here on every hardware version, not just VersionOne
                // as in GetMacroCassetteGoSteps.
                if (stepsToGo < 0)
                {
                    MessageHandler.Instance.RaiseMessage(
                        MessageHandler.MessageEventTypes.Error, "GetMacroCassetteGoWell1: The cassette is not allowed to move backward.");
                    return null;
                }



                MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
                theMacroCommand.theCommand = CommandTypes.CassetteGoWell1;


                // Both drive-sleep settings are switched off before the move, so the drive is
                // powered for the move and stays awake after it.
                ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandSleepAfterGoCassette(false);
                theMacroCommand.theCommands.Add(theArduinoCommand);
                theArduinoCommand = MeldatroCore.GetArduinoCommandSleepCassette(false);
                theMacroCommand.theCommands.Add(theArduinoCommand);

                theArduinoCommand = MeldatroCore.GetArduinoCommandGoCassette(StepperMotor.Directions.Clockwise, stepsToGo);
                theMacroCommand.theCommands.Add(theArduinoCommand);
                return theMacroCommand;
            }
        }




        /// <summary>
        /// Mirrors the well 1 macro using MicroStepsWell2 and the CassetteGoWell2 tag, with the
        /// same sentinel, homing and no-backward checks in the same order.
        /// </summary>
        public static MacroCommand GetMacroCassetteGoWell2(MeldatroCore theMeldatroCore)
        {

            if (theMeldatroCore.CurrentInfo == null || theMeldatroCore.CurrentInfo.MircoEepromConfig == null ||
                theMeldatroCore.CurrentInfo.MircoEepromConfig.MicroStepsWell2 == int.MinValue)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.Error, "GetMacroCassetteGoWell2: There is no information about the well2 position.");
                return null;
            }
            else if (!theMeldatroCore.TheCassette.IsPositionKnown())
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.Error, "GetMacroCassetteGoWell2: The cassette needs to be homed first for the position to be known.");
                return null;
            }
            else
            {

                // For example, well 2 at 18000 with the cassette at 9000 gives 9000 forward steps,
                // while a cassette already past 18000 gets null.
                int well2_Abs = theMeldatroCore.CurrentInfo.MircoEepromConfig.MicroStepsWell2;
                int currentAbsoulte = (int)theMeldatroCore.TheCassette.CurrentAbsoluteMicroPosition;

                int stepsToGo = well2_Abs - currentAbsoulte;

                if (stepsToGo < 0)
                {
                    MessageHandler.Instance.RaiseMessage(
                        MessageHandler.MessageEventTypes.Error, "GetMacroCassetteGoWell2: The cassette is not allowed to move backward.");
                    return null;
                }



                MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
                theMacroCommand.theCommand = CommandTypes.CassetteGoWell2;


                ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandSleepAfterGoCassette(false);
                theMacroCommand.theCommands.Add(theArduinoCommand);
                theArduinoCommand = MeldatroCore.GetArduinoCommandSleepCassette(false);
                theMacroCommand.theCommands.Add(theArduinoCommand);

                theArduinoCommand = MeldatroCore.GetArduinoCommandGoCassette(StepperMotor.Directions.Clockwise, stepsToGo);
                theMacroCommand.theCommands.Add(theArduinoCommand);
                return theMacroCommand;
            }
        }


        /// <summary>
        /// Builds the eject sequence with no precondition, so it always returns a macro. It
        /// computes a forward count to the exit point, wakes the cassette drive, moves, then puts
        /// both drives to sleep and turns the illumination LED off. The status LEDs are left as
        /// they are.
        /// </summary>
        public static MacroCommand GetMacroCassetteEject(MeldatroCore theMeldatroCore)
        {

            // maximum steps for the ejection
            int ejectionStepsMax = Cassette.CassetteExitFromHomeSteps;


            // The current position is read even when it is not known, but it is used only in the
            // known-position branch below.
            int currentAbsoulte = (int)theMeldatroCore.TheCassette.CurrentAbsoluteMicroPosition;
            int stepsToGo;
            int ejectOffset = 0;

            // The stored eject offset is used only when configuration is present and the value is
            // above the int.MinValue sentinel; otherwise the offset is 0.
            if (theMeldatroCore.CurrentInfo != null && theMeldatroCore.CurrentInfo.MircoEepromConfig != null && theMeldatroCore.CurrentInfo.MircoEepromConfig.MicroStepsEjectOffset > int.MinValue)
            {
                ejectOffset = theMeldatroCore.CurrentInfo.MircoEepromConfig.MicroStepsEjectOffset;
            }


   
            if (theMeldatroCore.TheCassette.IsPositionKnown())
            {

                // The count runs from the current position to the exit point, plus 400 extra steps
                // and the stored offset. For example, an exit point of 20000, a current position
                // of 9000 and an offset of -150 give 20000 - 9000 + 400 - 150 = 11250.
                stepsToGo = ejectionStepsMax - currentAbsoulte + 400 + ejectOffset;
            }
            else
            {
                // Without a known position the whole exit distance is used as if starting from
                // home; with the same numbers this gives 20000 + 400 - 150 = 20250.
                stepsToGo = ejectionStepsMax + 400 + ejectOffset;
            }

            // A negative count does not abort the eject, unlike the well macros. Two error
            // messages are raised and the count falls back to the unknown-position formula, so the
            // macro is still built.
            if (stepsToGo < 0)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.Error, "EjectCassette: The cassette is not allowed to move backward. stepsToGo: " + stepsToGo);
                stepsToGo = ejectionStepsMax + 400 + ejectOffset;
                MessageHandler.Instance.RaiseMessage(
                 MessageHandler.MessageEventTypes.Error, "EjectCassette: Setting stepsToGo: " + stepsToGo);
            }



            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.EjectCassette;


            ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandSleepAfterGoCassette(false);
            theMacroCommand.theCommands.Add(theArduinoCommand);
            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepCassette(false);
            theMacroCommand.theCommands.Add(theArduinoCommand);


            // eject
            theArduinoCommand = MeldatroCore.GetArduinoCommandGoCassette(StepperMotor.Directions.Clockwise, stepsToGo);
            theMacroCommand.theCommands.Add(theArduinoCommand);


            // send disabled to stepper drives to release them 


            // let cassette rotor sleep, we don't use it any way!


            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepAfterGoCassette(true);
            // Sleep is set both for after the next move and immediately, so the cassette drive is
            // released once the eject sequence has run.
            theMacroCommand.theCommands.Add(theArduinoCommand);
            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepCassette(true);
            theMacroCommand.theCommands.Add(theArduinoCommand);


            // The camera drive is put to sleep as well, although this macro never moves it.
            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepAfterGoCamera(true);
            theMacroCommand.theCommands.Add(theArduinoCommand);
            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepCamera(true);
            theMacroCommand.theCommands.Add(theArduinoCommand);


            theArduinoCommand = MeldatroCore.GetArduinoCommandSetIlluminationLed(0);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            return theMacroCommand;
        }



        /// <summary>
        /// Builds a multi-line description: the first line is "MacroCommand: " with the tag,
        /// followed by one line per step from that step's own ToString. An empty macro returns just
        /// " Empty", without the prefix or the tag.
        /// </summary>
        public override string ToString()
        {
            string desc = "MacroCommand: " + theCommand.ToString();
            if (theCommands.Count == 0)
            {
                return " Empty";
            }

            foreach (CommandBase aCommandBase in theCommands)
            {
                desc += System.Environment.NewLine + aCommandBase;
            }
            return desc;

        }



        /// <summary>
        /// Camera homing sequence. The camera drive is woken, moved 200 steps counter-clockwise,
        /// given a 200 ms pause, sent home with CameraDriveHomeSteps, and then the camera zero
        /// location is recorded. No precondition is checked.
        /// </summary>
        public static MacroCommand GetMacroCameraHome(MeldatroCore theMeldatroCore)
        {

            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.CameraGoHome;


            ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandSleepAfterGoCamera(false);
            theMacroCommand.theCommands.Add(theArduinoCommand);
            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepCamera(false);
            theMacroCommand.theCommands.Add(theArduinoCommand);


            // overshot
            theArduinoCommand = MeldatroCore.GetArduinoCommandGoCamera(StepperMotor.Directions.CounterClockwise, 200);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            // A 200 ms program-side pause separates the 200-step move from the home command, so
            // the two motor commands are not issued back to back.
            ProgramCommand wait200Command = new ProgramCommand(ProgramCommand.ProgramCommandTypes.SleepMs, theMeldatroCore);
            wait200Command.TheValue = 200;

            theMacroCommand.theCommands.Add(wait200Command);


            theArduinoCommand = MeldatroCore.GetArduinoCommandCameraGoHome(CameraDrive.CameraDriveHomeSteps);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            // The camera zero location is recorded after the home move, so later camera positions
            // are counted from the homed position.
            ProgramCommand theProgramCommand = new
              ProgramCommand(
            ProgramCommand.ProgramCommandTypes.SetCameraZeroLoctaion,
            theMeldatroCore
            );

            theMacroCommand.theCommands.Add(theProgramCommand);

            return theMacroCommand;
        }


        /// <summary>
        /// Single-step macro: a SleepMs step with aMilliSeconds as its value, passed through
        /// without validation.
        /// </summary>
        public static MacroCommand GetMacroWait(MeldatroCore theMeldatroCore, int aMilliSeconds)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.Wait;


            ProgramCommand theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.SleepMs,
                theMeldatroCore
                );
            theProgramCommand.TheValue = aMilliSeconds;
            theMacroCommand.theCommands.Add(theProgramCommand);


            return theMacroCommand;

        }


        /// <summary>
        /// Single-step camera move with no wake commands and no check that the camera position is
        /// known. The count is the target plus the current position. A negative result is turned
        /// into a positive count with the Clockwise direction; zero or a positive result goes
        /// CounterClockwise.
        /// </summary>
        public static MacroCommand GetMacroCameraGoToPosition(MeldatroCore theMeldatroCore, int aAbsPosition)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.CameraGoToPosition;

            int currentAbsoulte = (int)theMeldatroCore.TheCameraDrive.CurrentAbsoluteMicroPosition;
            // For example, a target of 300 with the camera at -1000 gives -700, which becomes 700
            // steps Clockwise; with the camera at 200 it gives 500 steps CounterClockwise.
            int stepsToGo = aAbsPosition + currentAbsoulte;

            StepperMotor.Directions direction = StepperMotor.Directions.CounterClockwise;

            if (stepsToGo < 0)
            {
                direction = StepperMotor.Directions.Clockwise;
                stepsToGo = -stepsToGo;
            }

            ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandGoCamera(direction, stepsToGo);

            theMacroCommand.theCommands.Add(theArduinoCommand);

            return theMacroCommand;


        }


        /// <summary>
        /// Wakes the camera drive and moves it by MicroStepsCameraOffset plus the current position.
        /// It reads CurrentInfo.MircoEepromConfig without the null and int.MinValue checks the well
        /// factories make, so that configuration must be present before calling.
        /// </summary>
        public static MacroCommand GetMacroCameraToTip(MeldatroCore theMeldatroCore)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.CameraGoToTip;

            ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandSleepAfterGoCamera(false);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepCamera(false);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            int currentAbsoulte = (int)theMeldatroCore.TheCameraDrive.CurrentAbsoluteMicroPosition;
            // For example, an offset of 4000 with the camera at -6000 gives -2000, which becomes
            // 2000 Clockwise steps; with the camera at -3000 it gives 1000 CounterClockwise steps.
            int stepsToGo = theMeldatroCore.CurrentInfo.MircoEepromConfig.MicroStepsCameraOffset + currentAbsoulte;
            StepperMotor.Directions direction = StepperMotor.Directions.CounterClockwise;

            if (stepsToGo < 0)
            {
                direction = StepperMotor.Directions.Clockwise;
                stepsToGo = -stepsToGo;
            }
            theArduinoCommand = MeldatroCore.GetArduinoCommandGoCamera
                (direction,
                stepsToGo);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            return theMacroCommand;
        }



        /// <summary>
        /// Shortest capture sequence: clear the image list, pause 10 ms, capture. It does not start
        /// streaming, query info or set Blocking.
        /// </summary>
        public static MacroCommand GetMacroCameraGrabImageFast(MeldatroCore theMeldatroCore)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.CameraGrabImageFast;

            ProgramCommand theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.MicroscopeCameraClearImageList,
                theMeldatroCore
                );
            theMacroCommand.theCommands.Add(theProgramCommand);

            theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.SleepMs,
                theMeldatroCore
                );
            theProgramCommand.TheValue = 10;
            theMacroCommand.theCommands.Add(theProgramCommand);

            theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.CaptureImage,
                theMeldatroCore
                );
            theMacroCommand.theCommands.Add(theProgramCommand);


            return theMacroCommand;
        }


        /// <summary>
        /// Capture sequence without starting streaming. When fast is false, a GetInfo request is
        /// inserted after the list is cleared. The pause is 20 ms rather than the 10 ms of the fast
        /// macro.
        /// </summary>
        public static MacroCommand GetMacroCameraGrabImageNoStreaming(MeldatroCore theMeldatroCore, bool fast)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.CameraGrabImage;


            ProgramCommand theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.MicroscopeCameraClearImageList,
                theMeldatroCore
                );
            theMacroCommand.theCommands.Add(theProgramCommand);

            if (!fast)
            {
                ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandGetInfo();
                theMacroCommand.theCommands.Add(theArduinoCommand);
            }


            theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.SleepMs,
                theMeldatroCore
                );
            theProgramCommand.TheValue = 20;
            theMacroCommand.theCommands.Add(theProgramCommand);

            theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.CaptureImage,
                theMeldatroCore
                );
            // This is the only grab macro in this class that marks its capture step as blocking.
            theProgramCommand.Blocking = true;
            theMacroCommand.theCommands.Add(theProgramCommand);




            return theMacroCommand;
        }

        /// <summary>
        /// Capture sequence that starts camera streaming after clearing the image list, requests
        /// info, pauses 20 ms and captures. Streaming is not stopped afterwards;
        /// GetMacroCameraStopStreaming builds that step separately.
        /// </summary>
        public static MacroCommand GetMacroCameraGrabImage(MeldatroCore theMeldatroCore)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.CameraGrabImage;


            ProgramCommand theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.MicroscopeCameraClearImageList,
                theMeldatroCore
                );
            theMacroCommand.theCommands.Add(theProgramCommand);

            theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.StartCameraStreaming,
                theMeldatroCore
                );
            theMacroCommand.theCommands.Add(theProgramCommand);

            ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandGetInfo();



            theMacroCommand.theCommands.Add(theArduinoCommand);


            theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.SleepMs,
                theMeldatroCore
                );
            theProgramCommand.TheValue = 20;
            theMacroCommand.theCommands.Add(theProgramCommand);

            theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.CaptureImage,
                theMeldatroCore
                );
            theMacroCommand.theCommands.Add(theProgramCommand);




            return theMacroCommand;
        }

        /// <summary>
        /// Convenience overload that builds the image-series macro with streaming started first.
        /// </summary>
        public static MacroCommand GetMacroCameraCaptureImages(MeldatroCore theMeldatroCore)
        {
            return GetMacroCameraCaptureImages(theMeldatroCore, true);
        }

        /// <summary>
        /// Convenience overload that builds the image-series macro without starting streaming.
        /// </summary>
        public static MacroCommand GetMacroCameraCaptureImagesNoStreaming(MeldatroCore theMeldatroCore)
        {
            return GetMacroCameraCaptureImages(theMeldatroCore, false);
        }


        /// <summary>
        /// Builds a focus series: one capture per entry in Properties.ManualFocusHeights, in list
        /// order, then a SaveImageList step and an optional stack save. Before the loop it clears
        /// the image list, optionally starts streaming, sets the illumination LED to
        /// Properties.IlluminationValue, requests info and wakes the camera drive. It reads
        /// CurrentInfo.MircoEepromConfig without null checks whenever OffsetIsFromHome is false.
        /// </summary>
        public static MacroCommand GetMacroCameraCaptureImages(MeldatroCore theMeldatroCore, bool streamingCapture)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.CameraCaptureImages;


            ProgramCommand theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.MicroscopeCameraClearImageList,
                theMeldatroCore
                );
            theMacroCommand.theCommands.Add(theProgramCommand);

            if (streamingCapture) {

                theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.StartCameraStreaming,
                theMeldatroCore
                );
                theMacroCommand.theCommands.Add(theProgramCommand);

            }

            ArduinoCommand theArduinoCommand = MeldatroCore.GetArduinoCommandSetIlluminationLed(theMeldatroCore.Properties.IlluminationValue);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            theArduinoCommand = MeldatroCore.GetArduinoCommandGetInfo();

            theMacroCommand.theCommands.Add(theArduinoCommand);


            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepAfterGoCamera(false);
            theMacroCommand.theCommands.Add(theArduinoCommand);

            theArduinoCommand = MeldatroCore.GetArduinoCommandSleepCamera(false);
            theMacroCommand.theCommands.Add(theArduinoCommand);



            int stepsToGo = 0;

            // When heights are not measured from home, the camera first goes to the negated EEPROM
            // offset and then to 100 steps before the first height, with 20 ms pauses after each
            // move. For example, an offset of 5000 and a first height of 1200 give -5000, then
            // -5000 + 1200 - 100 = -3900. Indexing [0] throws ArgumentOutOfRangeException if the
            // height list is empty.
            if (!theMeldatroCore.Properties.OffsetIsFromHome)
            {
                stepsToGo = -theMeldatroCore.CurrentInfo.MircoEepromConfig.MicroStepsCameraOffset;
                theArduinoCommand = MeldatroCore.GetArduinoCommandGoCameraAbsolute(stepsToGo);
                theMacroCommand.theCommands.Add(theArduinoCommand);

                theProgramCommand = new
                    ProgramCommand(ProgramCommand.ProgramCommandTypes.SleepMs, theMeldatroCore);

                theProgramCommand.TheValue = 20;
                theMacroCommand.theCommands.Add(theProgramCommand);

                stepsToGo = -theMeldatroCore.CurrentInfo.MircoEepromConfig.MicroStepsCameraOffset + theMeldatroCore.Properties.ManualFocusHeights[0] - 100;
                theArduinoCommand = MeldatroCore.GetArduinoCommandGoCameraAbsolute(stepsToGo);
                theMacroCommand.theCommands.Add(theArduinoCommand);

                theProgramCommand = new
                    ProgramCommand(ProgramCommand.ProgramCommandTypes.SleepMs, theMeldatroCore);

                theProgramCommand.TheValue = 20;
                theMacroCommand.theCommands.Add(theProgramCommand);
            }



            // This is the same list object held by Properties, not a copy, so changing
            // Properties.ManualFocusHeights while the loop runs would make the foreach throw.
            List<int> focusHeightsList = theMeldatroCore.Properties.ManualFocusHeights;


            // The extra pre-move is used only on VersionTwo hardware when heights are not measured
            // from home.
            bool moveBackStart = theMeldatroCore.HardwareVersion == MeldatroCore.HardwareVersions.VersionTwo;
            if (theMeldatroCore.Properties.OffsetIsFromHome) moveBackStart = false;


            // Per height: compute the absolute target, optionally go 400 steps short of it first,
            // move to it, pause 20 ms, capture, and pause 20 ms again. Continuing the example with
            // heights 1200 and 1500 on VersionTwo, the targets are -3800 (via -4200) and -3500
            // (via -3900). When heights are measured from home, the targets are simply -1200 and
            // -1500.
            foreach (int i in focusHeightsList)
            {

                if (!theMeldatroCore.Properties.OffsetIsFromHome)
                {
                    stepsToGo = -theMeldatroCore.CurrentInfo.MircoEepromConfig.MicroStepsCameraOffset + i;
                }
                else
                {
                    stepsToGo = -i;
                }

                // Going to the target minus 400 first means the final move to each height
                // approaches it from the same side.
                if (moveBackStart)
                {
                    theArduinoCommand = MeldatroCore.GetArduinoCommandGoCameraAbsolute(stepsToGo - 400);
                    theMacroCommand.theCommands.Add(theArduinoCommand);
                }
          

                theArduinoCommand = MeldatroCore.GetArduinoCommandGoCameraAbsolute(stepsToGo);
                theMacroCommand.theCommands.Add(theArduinoCommand);

                theProgramCommand = new
                    ProgramCommand(ProgramCommand.ProgramCommandTypes.SleepMs, theMeldatroCore);

                theProgramCommand.TheValue = 20;
                theMacroCommand.theCommands.Add(theProgramCommand);


                theProgramCommand = new
                    ProgramCommand(ProgramCommand.ProgramCommandTypes.CaptureImage, theMeldatroCore);

                // Each capture is labelled with its height, so a height of 1200 gives
                // "Image_D1200_"; duplicate heights give duplicate labels.
                theProgramCommand.TheImageMessage = "Image_D" + i + "_";
                theMacroCommand.theCommands.Add(theProgramCommand);

                theProgramCommand = new
                    ProgramCommand(ProgramCommand.ProgramCommandTypes.SleepMs, theMeldatroCore);
                theProgramCommand.TheValue = 20;
                theMacroCommand.theCommands.Add(theProgramCommand);


            }

            // The save step comes after all captures in the list, so the image list cleared at the
            // start holds the whole series when it is saved.
            theProgramCommand = new
            ProgramCommand(ProgramCommand.ProgramCommandTypes.SaveImageList, theMeldatroCore);
            theMacroCommand.theCommands.Add(theProgramCommand);


            // Saving for focus stacking is added only when the FocusStackImages property is set,
            // and it comes after the regular save.
            if (theMeldatroCore.Properties.FocusStackImages)
            {

                theProgramCommand = new
               ProgramCommand(ProgramCommand.ProgramCommandTypes.SaveImagesForStack, theMeldatroCore);
                theMacroCommand.theCommands.Add(theProgramCommand);


            }




            return theMacroCommand;
        }


        /// <summary>
        /// Single-step macro that passes the media type to a ChangeMediaType program step through
        /// TheValue.
        /// </summary>
        public static MacroCommand GetMacroCameraChangeMediaType(MeldatroCore theMeldatroCore, int aMediaType)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.ChangeMediaType;


            ProgramCommand theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.ChangeMediaType,
                theMeldatroCore
                );

            theProgramCommand.TheValue = aMediaType;
            theMacroCommand.theCommands.Add(theProgramCommand);

            return theMacroCommand;
        }

        /// <summary>
        /// Same ChangeMediaType step and tag as the integer overload, but it sets
        /// ACameraResolutions instead of TheValue.
        /// </summary>
        public static MacroCommand GetMacroCameraChangeMediaType(MeldatroCore theMeldatroCore, MicroscopeCamera.CameraResolutions aCameraResolution)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);
            theMacroCommand.theCommand = CommandTypes.ChangeMediaType;


            ProgramCommand theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.ChangeMediaType,
                theMeldatroCore
                );

            theProgramCommand.ACameraResolutions = aCameraResolution;
            theMacroCommand.theCommands.Add(theProgramCommand);

            return theMacroCommand;
        }




        /// <summary>
        /// Single-step macro that starts camera streaming through a program step; no device command
        /// is sent.
        /// </summary>
        public static MacroCommand GetMacroCameraStartStreaming(MeldatroCore theMeldatroCore)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);

            theMacroCommand.theCommand = CommandTypes.CameraStartStreaming;
            ProgramCommand theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.StartCameraStreaming,
                theMeldatroCore
                );
            theMacroCommand.theCommands.Add(theProgramCommand);

            return theMacroCommand;
        }

        /// <summary>
        /// Counterpart to the start macro: one StopCameraStreaming program step.
        /// </summary>
        public static MacroCommand GetMacroCameraStopStreaming(MeldatroCore theMeldatroCore)
        {
            MacroCommand theMacroCommand = new MacroCommand(theMeldatroCore);

            theMacroCommand.theCommand = CommandTypes.CameraStopStreaming;
            ProgramCommand theProgramCommand = new
                ProgramCommand(
                ProgramCommand.ProgramCommandTypes.StopCameraStreaming,
                theMeldatroCore
                );
            theMacroCommand.theCommands.Add(theProgramCommand);

            return theMacroCommand;
        }



    }
}
