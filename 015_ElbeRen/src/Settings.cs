/*
 * Keeps program settings in one XML document shared through a lazily created static instance. A
 * root Settings element holds group elements, and each group holds add elements whose key, value
 * and type attributes describe one setting. GetSettings loads an existing file, by default
 * searching three locations, while CreateSettings writes a new empty file and replaces the shared
 * instance. The read methods find groups by tag name anywhere in the document, take the first add
 * element with the requested key, and convert its text back to bool, int, double or string through
 * matchType. AddSetting changes only the in-memory document; SaveSettings writes it to the path
 * recorded at load or creation.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Windows.Forms;


namespace ElbeRen
{
	/// <summary>
	/// All constructors are private, so instances come only from GetSettings or CreateSettings,
	/// which store the one in use in _settings.
	/// </summary>
	public class Settings
	{
	    // Attributes names for reading and writing the settings file.
	    public static string ATTRIBUTE_KEY = "key";
	    public static string ATTRIBUTE_VALUE = "value";
	    public static string ATTRIBUTE_TYPE = "type";
	    /// <summary>
	    /// Each setting is one element of this name inside its group, for example an add element
	    /// with key FrameRate, value 30 and type int.
	    /// </summary>
	    public static string SETTING_NODE = "add";

	    // Root node name
	    public static string ROOT = "Settings";

	    // Groups names
	    public static string GROUP_CONTROLLER = "Controller";
	    /// <summary>
	    /// Group names become XML element names directly under the root through AddGroup, so each
	    /// must be a valid element name; reads match them with GetElementsByTagName.
	    /// </summary>
	    public static string GROUP_DEVICEMANAGER = "DeviceManager";

        // Groups names
        public static string GROUP_DEVICE_LUMENERA = "DeviceLumenera";
        public static string GROUP_DEVICE_FILE_CAMERA = "DeviceFileCamera";
        
        public static string GROUP_DEVICE_CANON = "DeviceCanon";
	    public static string GROUP_DEVICE_CANON_PS_REC = "DeviceCanonPS_REC";
	    public static string GROUP_DEVICE_FIREWIRE = "DeviceFireWire";
        public static string GROUP_DEVICE_DIRECT_SHOW = "DeviceDirectShow";
        public static string GROUP_DEVICE_UEYE = "uEye";

	    public static string GROUP_SERIAL_PORT_LOGGER = "SerialPortLogger";

	    // Controller keys
	    public static string CONTROLLER_IS_APPLICATION = "isApplication";
		public static string CONTROLLER_LOG_MESSAGES_TO_FILE = "logMessagesToFile";
		public static string CONTROLLER_LOG_FILE_PATH = "logFilePath";
		public static string CONTROLLER_AUTO_CONNECT_CAMERA = "autoConnectCamera";
		public static string CONTROLLER_AUTO_CONNECT_CAMERA_NAME = "autoConnectCameraName";
		public static string CONTROLLER_DESTINATION_DATE_SUB_DIR = "destinationDateSubDir";

		// Device manager keys
	    public static string DEVICEMANAGER_FIREWIRE_ENABLE = "fireWireEnable";
	    public static string DEVICEMANAGER_LUMENERA_ENABLE = "lumeneraEnable";
	    public static string DEVICEMANAGER_CANON_ENABLE = "canonEnable";
	    public static string DEVICEMANAGER_ZenriLix_ENABLE = "zenriLixEnable";
	    public static string DEVICEMANAGER_DIRECTSHOW_ENABLE = "directShowEnable";
	    public static string DEVICEMANAGER_UEYE_ENABLE = "uEyeEnable";

        // Device keys
	    public static string DEVICE_LUMENERA_CLIENTIP = "ClientIP";
	    public static string DEVICE_LUMENERA_CAMERAIP = "CameraIP";
	    public static string DEVICE_LUMENERA_FRAMERATE = "FrameRate";
	    public static string DEVICE_LUMENERA_UDP_PORT_NUMBER = "UdpPortNumber";
	    public static string DEVICE_LUMENERA_STATUS_SLEEP = "StatusSleep";

	    // File camera  keys
	    public static string DEVICE_FILE_CAMERA_SOURCE_DIR = "SourceDir";

	    // Serial port logger keys
	    public static string SERIAL_PORT_LOGGER_LOG_FILENAME = "LogFileName";
	    public static string SERIAL_PORT_LOGGER_PORT_NAME = "PortName";
	    public static string SERIAL_PORT_LOGGER_BAUD_RATE = "BaudRate";
	    public static string serial_PORT_LOGGER_PARITY = "Parity";
	    public static string SERIAL_PORT_LOGGER_DATA_BITS = "DataBits";
	    public static string SERIAL_PORT_LOGGER_STOP_BITS = "StopBits";

        /// <summary>
        /// LoadStandartFile tries these in this order. Relative paths resolve against the process
        /// working directory, and the second one climbs three directories using Windows separators.
        /// </summary>
        public static string DEFAULT_FILE_NAME1 = "settings.xml";
        public static string DEFAULT_FILE_NAME2 = "..\\..\\..\\settings.xml";
	    /// <summary>
	    /// Null until the first GetSettings or CreateSettings call succeeds. It is reassigned by
	    /// every CreateSettings call.
	    /// </summary>
	    private static Settings _settings;

        /// <summary>
        /// Used by GetSettings(). It throws FileNotFoundException through LoadStandartFile when
        /// none of the default locations holds the file.
        /// </summary>
        private Settings()
		{
		    init();
			LoadStandartFile();
		}
		
		private Settings(string aSettingsPath)
		{
            init();
            LoadSettingsFile(aSettingsPath);
		}
        
        /// <summary>
        /// createNewFile chooses between writing a fresh empty file at the path and loading an
        /// existing one. init runs first on both branches.
        /// </summary>
        private Settings(bool createNewFile, string aSettingsPath)	
		{
            if (createNewFile)
            {
                init();
                CreateNewSettingsFile(aSettingsPath);
            }
            else
            {
                init();
                LoadSettingsFile(aSettingsPath);
            }
		}

        /// <summary>
        /// Builds a document holding only an XML declaration and an empty Settings root, then
        /// writes it to aSettingsPath at once, overwriting any file already there.
        /// </summary>
        private void CreateNewSettingsFile(string aSettingsPath)
        {
            // Must be set before SaveSettings() below, which writes to this path.
            settingsPath = aSettingsPath;

            // Create an XML declaration.
            xmlSettingDoc = new XmlDocument();

            XmlNode xmldecl;
            xmldecl = xmlSettingDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            xmlSettingDoc.AppendChild(xmldecl);

            XmlElement root = xmlSettingDoc.CreateElement("", ROOT, "");
            xmlSettingDoc.AppendChild(root);

            SaveSettings();
        }
        
        ///////////////////////////////////////////////////////////////////////////
        /////// Files Loading
        ///////////////////////////////////////////////////////////////////////////
        private void LoadStandartFile()
        {
            // The first existing file wins, and settingsPath is set to that same path so later
            // saves go back to the file that was read.
            if (File.Exists(DEFAULT_FILE_NAME1))
            {
                settingsPath = DEFAULT_FILE_NAME1;
                LoadSettings(DEFAULT_FILE_NAME1);
                return;
            }
            else if (File.Exists(DEFAULT_FILE_NAME2))
            {
                settingsPath = DEFAULT_FILE_NAME2;
                LoadSettings(DEFAULT_FILE_NAME2);
                return;
            }
            // This final fallback uses the directory from MessageHandler.GetExecutableDirectory.
            // Only if the file is missing there too is an exception thrown, and it names that
            // directory.
            string path = MessageHandler.GetExecutableDirectory();
            string filepath = Path.Combine(path , DEFAULT_FILE_NAME1);
            if (File.Exists(filepath))
            {
                settingsPath = filepath;
                LoadSettings(filepath);
            }
            else
            {
                throw new FileNotFoundException("File not found ("+DEFAULT_FILE_NAME1+") in "+path+" .", filepath);
            }
        }


        private void LoadSettingsFile(string aSettingsPath)
        {
            // The path is recorded even when the file does not exist and the exception below is
            // thrown.
            settingsPath = aSettingsPath;
            if(File.Exists(settingsPath))
                LoadSettings(settingsPath);
            else{
                throw new FileNotFoundException("File not found (" + settingsPath + ").",settingsPath);
            }
        }

		private void init()
		{
		 
		}

        /// <summary>
        /// Add a new setting to the xml file. The setting is placed in a group.
        /// The setting values type can be int, double, bool or  string.
        /// </summary>
        /// <param name="aGroup"></param>
        /// <param name="aKey"></param>
        /// <param name="aValue"></param>
        public void AddSetting(string aGroup, string aKey, object aValue)
        {
            // Only direct children of the root are searched, by exact element name. The first
            // match is used, and a new group element is appended when none matches.
            XmlNodeList groupNodes = GetGroupNodes();
            XmlNode groupnode = null;
            foreach (XmlNode node in groupNodes)
            {
                if (node.Name == aGroup)
                {
                    groupnode = node;
                    break;
                }
            }

            if (groupnode == null)
            {
                groupnode = AddGroup(aGroup);
            }

            XmlNode settingNode = CreateSettingNode(aKey, aValue);
            // The setting is appended even if the group already holds the same key; reads return
            // the first one in document order. The change stays in memory until SaveSettings is
            // called.
            groupnode.AppendChild(settingNode);

        }

	    /// <summary>
	    /// Stores the value as text from Convert.ToString and a label from getTypeString so that
	    /// matchType can convert it back. For example, a double 2.5 becomes type double with its
	    /// current-culture text, which Double.Parse reads back under the same culture.
	    /// </summary>
	    private XmlNode CreateSettingNode(string aKey, object aValue)
	    {
	        XmlNode node = xmlSettingDoc.CreateElement(SETTING_NODE);
	        XmlAttribute keyAttr = xmlSettingDoc.CreateAttribute(ATTRIBUTE_KEY);
	        keyAttr.Value = aKey;

	        XmlAttribute valueAttr = xmlSettingDoc.CreateAttribute(ATTRIBUTE_VALUE);
	        valueAttr.Value = Convert.ToString(aValue);

	        XmlAttribute typeAttr = xmlSettingDoc.CreateAttribute(ATTRIBUTE_TYPE);
	        typeAttr.Value = getTypeString(aValue);

	        node.Attributes.SetNamedItem(keyAttr);
	        node.Attributes.SetNamedItem(valueAttr);
	        node.Attributes.SetNamedItem(typeAttr);

	        return node;
	    }
    
        /// <summary>
        /// Add a new block to the setting file. The block can contain many settings.
        /// </summary>
        /// <param name="aGroup"></param>
        private XmlNode AddGroup(string aGroup)
        {
            // Appended as the last child of the root. The new element holds no settings until
            // AddSetting appends one.
            XmlNode node = xmlSettingDoc.CreateElement(aGroup);

            XmlNode rootNode = GetSettingRootNode();
            rootNode.AppendChild(node);
            return node;
        }

        /// <summary>
        /// Get all the setting groups.
        /// </summary>
        /// <returns></returns>
        private XmlNodeList GetGroupNodes()
        {
            XmlNode rootNode = GetSettingRootNode();
            return rootNode.ChildNodes;
        }

        /// <summary>
        /// Get the setting root node.
        /// </summary>
        /// <returns></returns>
        private XmlNode GetSettingRootNode()
        {
            // Walks the top-level nodes from the first one (the XML declaration in files made by
            // CreateNewSettingsFile) until one is named Settings. The document must contain such
            // an element at top level; otherwise NextSibling reaches null and the Name access
            // throws.
            XmlNode node = xmlSettingDoc.FirstChild;
            while (node.Name != ROOT)
            {
                node = node.NextSibling;
            }
            return node;
        }

        /// <summary>
        /// Return the value of a setting. NULL is return if the setting does
        /// not exist.
        /// </summary>
        /// <param name="aGoup"></param>
        /// <param name="aKey"></param>
        /// <returns></returns>
        public object GetSetting(string aGoup, string aKey)
        {
        
        	XmlNodeList groups;
        	XmlNodeList groupSettings;
        	string aType;
        	string aValue;
        	

        	// GetElementsByTagName searches the whole document, not just the root's children, so
        	// an element with the group's name at any depth counts. Groups are scanned in document
        	// order.
        	groups = xmlSettingDoc.GetElementsByTagName(aGoup);
            // it might have multiple groups
        	for (int i = 0; i < groups.Count; i++ )
        	{
                // get all settings in a group
                groupSettings = groups[i].ChildNodes;
                for (int j = 0; j < groupSettings.Count; j++)
                {
                    if (groupSettings[j].Name == SETTING_NODE) // only for settings, there might be comments in the group
                    {
                        // Every add element in a searched group must carry key, value and type
                        // attributes. If one is missing, GetNamedItem returns null and the Value
                        // access throws.
                        if (groupSettings[j].Attributes.GetNamedItem(ATTRIBUTE_KEY).Value == aKey)
                        {
                            aValue = groupSettings[j].Attributes.GetNamedItem(ATTRIBUTE_VALUE).Value;
                            aType = groupSettings[j].Attributes.GetNamedItem(ATTRIBUTE_TYPE).Value;
                            // Returns the converted value boxed as object. For example, value 30
                            // with type int becomes an Int32 30.
                            return (matchType(aValue, aType));
                        }
                    }
                }
        	}
        	//Message about the non existing setting
        	MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Warning, "setting " + aGoup + " " + aKey + "does not extist.");
        	return(null);
        }

	    /// <summary>
	    /// Return the value of a setting without message on setting not found.
	    /// An ArgumentException is thrown if the setting does not exist.
	    /// </summary>
	    /// <param name="aGoup"></param>
	    /// <param name="aKey"></param>
	    /// <returns></returns>
	    public object GetSettingNoLogMessage(string aGoup, string aKey)
	    {
	        

	        XmlNodeList groups;
	        XmlNodeList groupSettings;
	        string aType;
	        string aValue;


	        // Uses the same search as GetSetting(string, string); only the not-found outcome
	        // differs.
	        groups = xmlSettingDoc.GetElementsByTagName(aGoup);
	        // it might have multiple groups
	        for (int i = 0; i < groups.Count; i++)
	        {
	            // get all settings in a group
	            groupSettings = groups[i].ChildNodes;
	            for (int j = 0; j < groupSettings.Count; j++)
	            {
	                if (groupSettings[j].Name == SETTING_NODE) // only for settings, there might be comments in the group
	                {
	                    if (groupSettings[j].Attributes.GetNamedItem(ATTRIBUTE_KEY).Value == aKey)
	                    {
	                        aValue = groupSettings[j].Attributes.GetNamedItem(ATTRIBUTE_VALUE).Value;
	                        aType = groupSettings[j].Attributes.GetNamedItem(ATTRIBUTE_TYPE).Value;
	                        return (matchType(aValue, aType));
	                    }
	                }
	            }
	        }
	       // The message includes settingsPath so the file in use can be identified.
	       throw new ArgumentException("Setting not found, Group: " + aGoup + " key: " + aKey + " file path: " + settingsPath);
	    }
	    
        /// <summary>
        /// Get the setting values ( Key, Value and Type)
        /// </summary>
        /// <param name="aGoup"></param>
        /// <param name="aKey"></param>
        /// <param name="aSetting"></param>
        /// <returns></returns>
		public bool GetSetting(string aGoup, string aKey, SettingsEntry aSetting)
        {
        
        	XmlNodeList groups;
        	XmlNodeList groupSettings;
        	string aType;
        	string aValue;
        	// Uses the same search again, but writes the result into the caller's SettingsEntry.
        	// Key, Type and Value are set only on success; a false result leaves the entry
        	// untouched and raises no message.
        	groups = xmlSettingDoc.GetElementsByTagName(aGoup);
            // it might have multiple groups
        	for (int i = 0; i < groups.Count; i++ )
        	{
                // get all settings in a group
                groupSettings = groups[i].ChildNodes;
                for (int j = 0; j < groupSettings.Count; j++)
                {
                    if (groupSettings[j].Name == SETTING_NODE) // only for settings, there might be comments in the group
                    {
                        if (groupSettings[j].Attributes.GetNamedItem(ATTRIBUTE_KEY).Value == aKey)
                        {
                            aValue = groupSettings[j].Attributes.GetNamedItem(ATTRIBUTE_VALUE).Value;
                            aType = groupSettings[j].Attributes.GetNamedItem(ATTRIBUTE_TYPE).Value;
                            aSetting.Key = aKey;
                            aSetting.Type = aType;
                            aSetting.Value = matchType(aValue, aType);
                            return(true);
                        }
                    }
                }
        	}
        	return(false);
        }

	    /// <summary>
	    /// Convert the string to an object based on the string type.
	    /// </summary>
	    /// <param name="aValue"></param>
	    /// <param name="aType"></param>
	    /// <returns></returns>
        private static object matchType(string aValue, string aType)
        {
            // Labels such as path, IPAddress or any unknown one come back as the raw string. bool,
            // int and double use Parse, which throws FormatException on text that does not fit,
            // for example type int with value 3.5.
            switch (aType)
            {
                case "bool":
                    return (Boolean.Parse(aValue));
                case "string":
                    return (aValue);
                case "path":
                    return (aValue);
                case "IPAddress":
                    return (aValue);
                case "int":
                    return (Int32.Parse(aValue));
                case "double":
                    return (Double.Parse(aValue));
                default:
                    return (aValue);
            }

        }

		  private static string getTypeString(object aValue)
	    {
	      // aValue must not be null, since GetType is called on it. Only exact types match, so
	      // long, float or an enum gets the label string and is read back as its text.
	      Type myType = aValue.GetType();
	      if(myType == typeof(bool))
	      {
	          return("bool");
	      }
	      else if(myType == typeof(string))
	      {
	          return("string");
	      }
	      else if(myType == typeof(int))
	      {
	          return("int");
	      }
	      else if(myType == typeof(double))
	      {
	          return("double");
	      }
	      else
	      {
	          return("string");
	      }    
	          
	    }

		public void SaveSettings(string aFileName)
		{
            // A null encoding makes XmlTextWriter write UTF-8. The file is created or overwritten,
            // and settingsPath is not changed, so SaveSettings() keeps using the earlier path.
            XmlTextWriter textWriter = new
            XmlTextWriter(aFileName, null);
			textWriter.Formatting = Formatting.Indented;
			xmlSettingDoc.Save(textWriter);
			
			// Close flushes the indented output and releases the file.
			textWriter.Close();
		}
		
		public void SaveSettings()
		{
			// Writes to the path recorded by the last load or create; this is how AddSetting
			// changes reach disk.
			SaveSettings(settingsPath);
		}
		
		private static System.Xml.XmlValidatingReader reader;
		private static XmlTextReader txtReader;
		/// <summary>
		/// The in-memory settings tree, replaced by each load or create. All reads and AddSetting
		/// calls work on it.
		/// </summary>
		private XmlDocument xmlSettingDoc;
		
		/// <summary>
		/// The target of SaveSettings(). It is set by every constructor path before loading or
		/// creating.
		/// </summary>
		private string settingsPath;
		private void LoadSettings(string aFileName)
		{
		    // Validation problems are reported to ValidationCallback instead of being thrown, so
		    // they do not stop loading; XML that cannot be parsed still makes Load throw.
		    ValidationEventHandler eventHandler = ValidationCallback;
		      try
		      {
					// Create the XML famework reader.
		         txtReader = new XmlTextReader(aFileName);
		         // With a null XmlResolver, neither reader fetches external resources that the
		         // file references.
		         txtReader.XmlResolver = null;

		         // Set the validation event handler.
		         reader = new XmlValidatingReader(txtReader);
		         reader.XmlResolver = null;
		         reader.ValidationEventHandler+=eventHandler;

				 //Load the XML file
				 xmlSettingDoc = new XmlDocument();
				 xmlSettingDoc.Load(reader);

			}
		      catch (Exception e)
		      {
		          Console.WriteLine("Validation error loading: {0}", aFileName);
		          // A bare throw rethrows the original exception with its stack trace. The
		          // constructor then fails, _settings is not assigned, and a later GetSettings
		          // call tries again.
		          throw;
		      }
		      finally
		      {
		         // Runs whether loading succeeded or failed.
		         if (reader != null)
		            reader.Close();
		      }
		}
		
		
		public static Settings GetSettings()
		{
			// The first call constructs and loads; later calls return the same instance.
			if(_settings == null)
			{
				_settings = new Settings();
			}
			
			return(_settings);
		}
		/// <summary>
		/// Load a file with settings.
		/// </summary>
		/// <param name="aSettingsPath"></param>
		/// <returns></returns>
	    public static Settings GetSettings(string aSettingsPath)
		{
			// aSettingsPath matters only on the first call. Once an instance exists, however it
			// was created, it is returned unchanged and the path is ignored.
			if(_settings == null)
			{
				_settings = new Settings(aSettingsPath);
			}
			
			return(_settings);
		}
		/// <summary>
		/// Create a new empty settings file and load it. All the old setings will be erased.
		/// </summary>
		/// <param name="aSettingsPath"></param>
		/// <returns></returns>
        public static Settings CreateSettings(string aSettingsPath)
		{
			// Always replaces the shared instance, so Settings references that callers already
			// hold keep pointing at the old document.
			_settings = new Settings(true, aSettingsPath);
			return(_settings);
		}


        /// <summary>
        /// Only writes the message to the console; it neither throws nor records the problem.
        /// </summary>
        private static void ValidationCallback (object sender, ValidationEventArgs args)
        {
            Console.WriteLine (args.Message);
        }
	

	
	}
}
