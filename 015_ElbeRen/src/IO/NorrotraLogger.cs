/*
 * Writes log lines to a text file through an NSpring file logger and can also pass each line to a
 * MessageSendCallback. Unless writeRaw is set, LogMessage puts a local timestamp before each line.
 * Only the parameterless and path-only constructors open the file and write a start line at once;
 * the other two open it on the first message.
 */
using System;

namespace ElbeRen.IO
{
	public class NorrotraLogger
	{
		public const string DATE_TIME_FORMAT = "yyyy.MM.dd HH:mm:ss:fff";

		private NSpring.Logging.Logger logger;
		private bool logMessagesToFile = true;
		private MessageSendCallback messageSendCallback;
		/// <summary>
		/// A relative path, resolved against the current working directory.
		/// </summary>
		private readonly string logFilePath = @".\ImbadaLog.txt";
		private readonly bool timeStamp = true;
		private readonly bool writeRaw = false;

		public NorrotraLogger(string logFilePath, bool writeRaw)
		{
			this.logFilePath = logFilePath;
			this.writeRaw = writeRaw;
		}

		public NorrotraLogger(string logFilePath, bool writeRaw, bool timeStamp)
		{
			this.logFilePath = logFilePath;
			this.writeRaw = writeRaw;
			this.timeStamp = timeStamp;
		}

		public NorrotraLogger(string logFilePath)
		{
			this.logFilePath = logFilePath;
			Init();
		}

		public NorrotraLogger()
		{
			Init();
		}

		public string LogFilePath
		{
			get
			{
				return logFilePath;

			}
		}

		private void Init()
		{
			OpenLogger();
			if (!writeRaw)
			{
				LogMessage("Logger started.");
			}
		}

		private void OpenLogger()
		{
			logger = NSpring.Logging.Logger.CreateFileLogger(logFilePath, (timeStamp ? "{ts}{z} {msg}" : "{msg}"));
			logger.EventFormatter.Suffix = "";
			logger.IsBufferingEnabled = true;
			logger.BufferSize = 100;
			logger.Open();
		}

		public void Close()
		{
			if (messageSendCallback != null)
			{
				messageSendCallback = null;
			}
			if (logger != null)
			{
				logger.Close();
				logger.Close();
				logger = null;
			}
		}

		public void SetMessageCallback(MessageSendCallback aMessageSendCallback)
		{
			this.messageSendCallback = aMessageSendCallback;
		}

		public void LogMessage(string message)
		{
			if (!writeRaw)
			{
				message = CreateMessage(message);
			}
			SendMessage(message);
		}

		private void SendMessage(string message)
		{
			// The callback runs before the file write and receives the same line, including any
			// timestamp prefix.
			if (messageSendCallback != null)
			{
				messageSendCallback(message);
			}
			if (logMessagesToFile)
			{
				if (logger != null && logger.IsOpen)
				{
					logger.Log(NSpring.Logging.Level.Info, message);
				}
				else
				{
					// Reopens when the logger was never opened or has been closed, so logging
					// after Close creates the file logger again with the same path and format.
					OpenLogger();
					logger.Log(NSpring.Logging.Level.Info, message);
				}
			}
		}

		public bool IsOpen()
		{
			return (logger != null && logger.IsOpen);
		}

		private static string CreateMessage(string inMessage)
		{
			string outMessage = "";
			// Produces "(yyyy.MM.dd HH:mm:ss:fff) message" in local time.
			outMessage = "(" + GetTimeStampString() + ") " + inMessage;
			return outMessage;
		}

		protected static string GetTimeStampString()
		{
			string now = System.DateTime.Now.ToString(DATE_TIME_FORMAT);
			return now;
		}

		public override string ToString()
		{
			return "Logger: " + logFilePath;
		}
	}
}
