/*
 * Models one command for the serial-attached controller: a fixed command kind, plus an optional
 * integer argument or an EEPROM config, turned by GetSerialCommandString into a short text of one
 * letter, optionally followed by numbers. int.MinValue is the "not set" marker for value,
 * AbsolutValue and the config's eject offset, and each check compares against it. When a required
 * argument is missing, the method reports an ErrorDetailed message through MessageHandler, with
 * this command's ToString text, and still returns a string instead of throwing. ToString extends
 * the base description with only the parts that are set. Nothing in this class changes HasBeenSend
 * after construction.
 */
using System;
using ElbeRen;
using IxvoTra.Micro;

namespace IxvoTra.Commands
{
    public class ArduinoCommand : CommandBase
    {

        /// <summary>
        /// Members get implicit values 0 to 20 in declaration order, so inserting or reordering
        /// shifts the numbers of later members. Every member has a case in GetSerialCommandString,
        /// and a new member without one reaches the default branch and throws.
        /// </summary>
        public enum ArduinoCommandset
        {
            GetInfo,
            Sup,
            Pause,
            Continue,
            GoStepsCamera,
            GoStepsCassette,
            SetDelayUsCamera,
            SetDelayUsCassette,
            SleepAfterGoCamera,
            SleepAfterGoCassette,
            SleepCamera,
            SleepCassette,
            GoHomeStepsCassette,
            GoHomeStepsCamera,
            SetStatusLedGreen,
            SetIlluminationLed,
            SetMicroConfigAndSaveToEeprom,
            GoStepsCameraAbsolute,
            EmergencyStop,
            SetStatusLedBlue,
            SetStatusLedRed
        }

        /// <summary>
        /// Fixed at construction; it alone picks the letter GetSerialCommandString emits.
        /// </summary>
        internal readonly ArduinoCommandset theCommand;

        private readonly MircoEepromConfig mircoEepromConfig;

        private bool hasBeenSend;

        /// <summary>
        /// Any value other than int.MinValue counts as given, including 0 and negatives, and is
        /// appended as is, so -5 for GoStepsCamera gives "g-5".
        /// </summary>
        private int value = int.MinValue;

        /// <summary>
        /// Uses the same int.MinValue marker; in this class only ToString reads it, and it never
        /// enters the serial string.
        /// </summary>
        public int AbsolutValue = int.MinValue;

        /// <summary>
        /// Leaves value at the marker, so commands that take an argument need Value set before
        /// GetSerialCommandString or they fall back to their default text.
        /// </summary>
        public ArduinoCommand(ArduinoCommandset theCommand)
            : base(CommandTypes.ArduinoCommand)
        {
            this.theCommand = theCommand;
        }

        public ArduinoCommand(ArduinoCommandset theCommand, int value) : base(CommandTypes.ArduinoCommand)
        {
            this.theCommand = theCommand;
            this.value = value;
        }

        /// <summary>
        /// The only constructor that sets the config; with either other constructor,
        /// SetMicroConfigAndSaveToEeprom produces an empty string and an error message.
        /// </summary>
        public ArduinoCommand(ArduinoCommandset theCommand, MircoEepromConfig mircoEepromConfig) : base(CommandTypes.ArduinoCommand)
        {
            this.theCommand = theCommand;
            this.mircoEepromConfig = mircoEepromConfig;
        }
        
        public ArduinoCommandset TheCommand
        {
            get
            {
                return theCommand;
            }
        }

        public int Value
        {
            get { return value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Starts false; this class only stores the flag for callers to set and read.
        /// </summary>
        public bool HasBeenSend
        {
            get
            {
                return hasBeenSend;
            }

            set
            {
                hasBeenSend = value;
            }
        }

        /// <summary>
        /// Concatenates the letter and the argument with no separator, for example GoStepsCassette
        /// with value 250 gives "h250". A missing argument is reported, not thrown; only the
        /// default branch throws.
        /// </summary>
        public string GetSerialCommandString()
        {
            string comandString;

            switch (theCommand)
            {
                case ArduinoCommandset.GetInfo:
                    comandString = "i";
                    break;
                case ArduinoCommandset.Pause:
                    comandString = "p";
                    break;
                case ArduinoCommandset.Continue:
                    comandString = "s";
                    break;
                // Falls through to the same "g" encoding as GoStepsCamera and uses value, not
                // AbsolutValue.
                case ArduinoCommandset.GoStepsCameraAbsolute:
                case ArduinoCommandset.GoStepsCamera:
                    if (value > int.MinValue)
                        comandString = "g" + value;
                    else
                    {
                        // Concatenating this calls the ToString override, so the message carries
                        // the type, command and whatever fields are set.
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no value specifyed for ArduinoCommandset.GoStepsCamera: " + this);
                        // Movement commands fall back to a zero argument, "g" + 0 giving "g0",
                        // rather than to an empty string.
                        comandString = "g" + 0;
                    }
                    break;

                case ArduinoCommandset.GoStepsCassette:
                    if (value > int.MinValue)
                        comandString = "h" + value;
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no value specifyed for ArduinoCommandset.GoStepsCassette: " + this);
                        comandString = "h" + 0;
                    }
                    break;

                case ArduinoCommandset.GoHomeStepsCamera:
                    if (value > int.MinValue)
                        comandString = "y" + value;
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no value specifyed for ArduinoCommandset.GoHomeStepsCamera: " + this);
                        comandString = "y" + 0;
                    }
                    break;

                case ArduinoCommandset.GoHomeStepsCassette:
                    if (value > int.MinValue)
                        comandString = "u" + value;
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no value specifyed for ArduinoCommandset.GoHomeStepsCassette: " + this);
                        comandString = "u" + 0;
                    }
                    break;

                // Produces the same "s" text as Continue.
                case ArduinoCommandset.Sup:
                    comandString = "s";
                    break;

                case ArduinoCommandset.EmergencyStop:
                    comandString = "e";
                    break;

                // From here on a missing argument yields an empty string instead of a zero
                // argument.
                case ArduinoCommandset.SetDelayUsCamera:
                    if (value > int.MinValue)
                        comandString = "d" + value;
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no value specifyed for ArduinoCommandset.SetDelayUsCamera: " + this);
                        comandString = "";
                    }
                    break;

                case ArduinoCommandset.SetDelayUsCassette:
                    if (value > int.MinValue)
                        comandString = "f" + value;
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no value specifyed for ArduinoCommandset.SetDelayUsCassette: " + this);
                        comandString = "";
                    }
                    break;

                case ArduinoCommandset.SetStatusLedGreen:
                    if (value > int.MinValue)
                        comandString = "t" + value;
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no value specifyed for ArduinoCommandset.SetStatusLedGreen: " + this);
                        comandString = "";
                    }
                    break;

                case ArduinoCommandset.SetStatusLedBlue:
                    if (value > int.MinValue)
                        comandString = "r" + value;
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no value specifyed for ArduinoCommandset.SetStatusLedBlue: " + this);
                        comandString = "";
                    }
                    break;

                case ArduinoCommandset.SetStatusLedRed:
                    if (value > int.MinValue)
                        comandString = "o" + value;
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no value specifyed for ArduinoCommandset.SetStatusLedRed: " + this);
                        comandString = "";
                    }
                    break;

                case ArduinoCommandset.SetIlluminationLed:
                    if (value > int.MinValue)
                        comandString = "l" + value;
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no value specifyed for ArduinoCommandset.SetIlluminationLed: " + this);
                        comandString = "";
                    }
                    break;

                case ArduinoCommandset.SleepAfterGoCamera:
                    if (value > int.MinValue)
                        comandString = "n" + value;
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no value specifyed for ArduinoCommandset.SleepAfterGoCamera: " + this);
                        comandString = "";
                    }
                    break;

                case ArduinoCommandset.SleepAfterGoCassette:
                    if (value > int.MinValue)
                        comandString = "m" + value;
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no value specifyed for ArduinoCommandset.SleepAfterGoCassette: " + this);
                        comandString = "";
                    }
                    break;

                case ArduinoCommandset.SleepCamera:
                    if (value > int.MinValue)
                        comandString = "j" + value;
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no value specifyed for ArduinoCommandset.SleepCamera: " + this);
                        comandString = "";
                    }
                    break;

                case ArduinoCommandset.SleepCassette:
                    if (value > int.MinValue)
                        comandString = "k" + value;
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no value specifyed for ArduinoCommandset.SleepCassette: " + this);
                        comandString = "";
                    }
                    break;
                case ArduinoCommandset.SetMicroConfigAndSaveToEeprom:
                    // Needs the config from the third constructor; the integer value plays no part
                    // in this case.
                    if (mircoEepromConfig != null)
                    {
                        // The eject offset is optional: with steps 10, 20, 30 and eject offset 40
                        // the text is "w10 20 30 40", and with the eject offset at int.MinValue it
                        // is "w10 20 30".
                        if (mircoEepromConfig.MicroStepsEjectOffset > int.MinValue)
                            comandString = "w" + mircoEepromConfig.MicroStepsWell1 + " " + mircoEepromConfig.MicroStepsWell2 + " " + mircoEepromConfig.MicroStepsCameraOffset + " " + mircoEepromConfig.MicroStepsEjectOffset;
                        else
                            comandString = "w" + mircoEepromConfig.MicroStepsWell1 + " " + mircoEepromConfig.MicroStepsWell2 + " " + mircoEepromConfig.MicroStepsCameraOffset;
                    }
                    else
                    {
                        // No config means nothing to encode, so after the error message the result
                        // is empty.
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorDetailed, "GetSerialCommandString: no mircoEepromConfig specifyed for ArduinoCommandset.SetMicroConfigAndSaveToEeprom: " + this);
                        comandString = "";
                    }
                break;

                default:
                    // Reached only for a command value cast from an integer outside the declared
                    // members, since each member has its own case.
                    throw new ArgumentOutOfRangeException();
            }

            return comandString;
        }

        /// <summary>
        /// Appends only fields that differ from their unset markers, for example "Type:
        /// ArduinoCommand Command: GoStepsCamera value: 100".
        /// </summary>
        public override string ToString()
        {
            string stringtoreturn = base.ToString();

            stringtoreturn += " Command: " + theCommand;

            if (value > int.MinValue)
                stringtoreturn += " value: " + value;

            if (mircoEepromConfig != null)
                stringtoreturn += " Config: " + mircoEepromConfig?.ToString();

            if (AbsolutValue > int.MinValue)
                stringtoreturn += " AbsolutValue: " + AbsolutValue;

            return stringtoreturn;
        }
    }
}
