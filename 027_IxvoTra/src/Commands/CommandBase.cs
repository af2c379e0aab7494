/*
 * Holds the state shared by every command: a type fixed in the constructor, a finished flag, and
 * Blocking and Timeout fields, which ToString prints only when they differ from their defaults.
 */
using System;

namespace IxvoTra.Commands
{
    public class CommandBase
    {
        public enum CommandTypes
        {
            ArduinoCommand,
            ProgramCommand,
            Unkown
        }

        private CommandTypes commandType;

        /// <summary>
        /// Starts false; this class only stores it and exposes it through ExcutionHasFinished.
        /// </summary>
        private bool excutionHasFinished = false;

        public bool Blocking = false;

        /// <summary>
        /// -1 means no timeout was set, and ToString then leaves it out.
        /// </summary>
        public int Timeout = -1;

        public CommandBase(CommandTypes aCommandType)
        {
            commandType = aCommandType;
        }

        

        public CommandTypes CommandType
        {
            get
            {
                return commandType;
            }
        }

        public bool ExcutionHasFinished
        {
            get
            {
                return excutionHasFinished;
            }

            set
            {
                excutionHasFinished = value;
            }
        }

        public override string ToString()
        {
            string stringToReturn = "Type: " + commandType;

            if (Timeout != -1)
                stringToReturn += " Timeout: " + Timeout;

            // Printed only when true, so the text then always reads "Blocking: True".
            if (Blocking)
                stringToReturn += " Blocking: " + Blocking;

            return stringToReturn;
        }
    }
}
