/*
 * Carries one log message, its type and its timestamp from MessageHandler to event subscribers.
 * The type starts as Unknown and the text as empty.
 */
using System;
using System.Windows.Forms;

namespace ElbeRen
{
    public class MessageEventsArgs : EventArgs
    {
        #region Members variables

        private DateTime theMessageTime;

        #endregion
        

        #region Member  methods


        public DateTime TheMessageTime
        {
            get
            {
                return theMessageTime;
            }
            set
            {
                theMessageTime = value;
            }
        }

        private MessageHandler.MessageEventTypes theMessageEventType = MessageHandler.MessageEventTypes.Unknown;
        
        public MessageHandler.MessageEventTypes TheMessageEventType
        {
            get
            {
                return theMessageEventType;
            }
            set
            {
                theMessageEventType = value;
            }
        }

        private String theMessage = "";

        public string TheMessage
        {
            get
            {
                return theMessage;
            }
            set
            {
                theMessage = value;
            }
        }
       
       

        public override string ToString()
        {
            // Produces "[timestamp] [type] text", with the time in DATE_TIME_FORMAT. The flags
            // enum prints its name, and a combined value such as Unknown|Debug prints as "Unknown,
            // Debug".
            return "[" + MessageHandler.GetTimeStampString(theMessageTime) + "] [" + theMessageEventType + "] " + theMessage;
        }

     
        #endregion
    }
}
