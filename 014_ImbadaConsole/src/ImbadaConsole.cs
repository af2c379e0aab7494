/*
 * Runs an interactive text console over a camera controller, where every line of output and input
 * travels through ConsoleEvent instead of System.Console. writeToConsole fires a "WriteLine"
 * event, and readFromConsole fires "ReadLine" and then polls until the host answers with a
 * "ReadLineReturn" event, which ConsoleEventHappened turns into a flag and a value. startConsole
 * picks up the controller's active camera and then runs doSomething, which reads commands and
 * passes each one to ExecuteCommand until quit is set, then cleans up the devices.
 * connectedCameraName and parameterNameList are shared by all the commands, and parameter edits
 * read a parameter, change a copy and send the copy back through the controller.
 */
using System;
using System.Collections;
using ElbeRen;
using ElbeRen.Interfaces;

namespace ImbadaConsole
{
	public class ImbadaConsole
	{
		#region constants

		/// <summary>
		/// The trailing space is part of the prefix, so "set Gain" yields the name "Gain", while a
		/// bare "set" does not match here.
		/// </summary>
		private const string COMMAND_SET = "set ";
		private const string COMMAND_AUTO = "auto";
		private const string COMMAND_MANUAL = "manual";

		#endregion

		#region members

		/// <summary>
		/// Created in the constructor and never replaced, so every command goes to this one
		/// controller.
		/// </summary>
		private ElbeRen.Interfaces.IController imbadaController;
		/// <summary>
		/// Set by the quit, exit and end commands or by stopConsole; the command loop and every
		/// wait in readFromConsole stop on it.
		/// </summary>
		private bool quit;

		/// <summary>
		/// Stays null until startConsole finds an active camera or connectDevice picks one, and is
		/// passed as is to every controller call.
		/// </summary>
		private string connectedCameraName;
		/// <summary>
		/// Holds the names shown by the list command; their positions are the numbers the user
		/// types to choose one.
		/// </summary>
		private ArrayList parameterNameList = new ArrayList();
		/// <summary>
		/// Holds the auto and manual words that setDeviceParameter accepts instead of a number; it
		/// stays empty until doSomething fills it.
		/// </summary>
		private ArrayList ParameterCommandList = new ArrayList();

		/// <summary>
		/// Cleared by readFromConsole before each request and set by ConsoleEventHappened when the
		/// reply arrives, so together with readLineReturnValue it hands one line from the host to
		/// the waiting reader.
		/// </summary>
		private bool readLineReturn;
		private string readLineReturnValue;
		#endregion

		#region properties
		public ElbeRen.Interfaces.IController ImbadaController
		{
			get { return imbadaController; }
		}
		#endregion
		#region constructors
		/// <summary>
		/// The constructor subscribes the class to its own event, so any host that fires
		/// "ReadLineReturn" through FireConsoleEvent reaches ConsoleEventHappened.
		/// </summary>
		public ImbadaConsole()
		{
			// register controller console events
			ConsoleEvent +=new Interfaces.ConsoleEventHandler(ConsoleEventHappened);
			// create controller
            imbadaController = new ApplicationController.Controller();
		}
		#endregion

		#region private methods

		#region console events
		/// <summary>
		/// Only "ReadLineReturn" events are handled; the value is stored before the flag is set, so
		/// readFromConsole reads a complete answer as soon as its loop ends.
		/// </summary>
		private void ConsoleEventHappened(object sender, Interfaces.ConsoleEventArgs e)
		{
            switch (e.EventType)
			{
                case "ReadLineReturn":
				{
					readLineReturn = true;
					readLineReturnValue = e.EventMessage;
					break;
				}		
			}
		}
		#endregion

		#region start and stop console
		//----------------------------------------------------------------------------------------
		// startConsole
		//----------------------------------------------------------------------------------------
		public void startConsole()
		{
			// The welcome text goes through the event like all other output, so nothing is shown
			// unless the host handles "WriteLine".
			writeToConsole("Imbada has started...");

			//if there is a camera in the list, we connect to it
			if (imbadaController.ActiveCameraName != null)
				connectedCameraName = imbadaController.ActiveCameraName;	
			
			// Blocks here until the command loop ends.
			doSomething();
		} 
		//----------------------------------------------------------------------------------------
		// stopConsole
		//----------------------------------------------------------------------------------------
		public void stopConsole()
		{
			writeToConsole("Imbada is stopping ...");
			quit = true;

		}
		#endregion
		#region command actions
		//----------------------------------------------------------------------------------------
		// executeCommand
		//----------------------------------------------------------------------------------------
		private void ExecuteCommand(string command)
		{
			//update parameter list
			if (connectedCameraName != null)
			{
				// The names are fetched again before each command, so set and plain name lookups
				// see the current list of the connected camera.
				parameterNameList = imbadaController.getParameterNameList(connectedCameraName);
			}
			
			// This list is built for every command but is shown only by help.
			ArrayList cmdList = new ArrayList();
			cmdList.Add("test (just a test)");
			cmdList.Add("devices (list all found devices)");
			cmdList.Add("list (list all parameters for a device and choose one)");
			cmdList.Add("connect (connect device)");
			cmdList.Add("TakePicture or TP (take a picture)");
			cmdList.Add("TP10 (take 10 pictures (timing test))");
			cmdList.Add("TP100 (take 100 pictures (timing test))");
             cmdList.Add("StartStream (start streaming images)");
             cmdList.Add("StopStream (stop streaming images)");
			cmdList.Add("quit");
			cmdList.Add("exit");
			cmdList.Add("help (this message)");
			
			string parameterName;
			//parameter commands
			if (command.StartsWith(COMMAND_SET))
			{
				// Only the four-character prefix is removed; the rest must match a name exactly,
				// including case, because "set " is tested before any lowering.
				parameterName = command.Remove(0,COMMAND_SET.Length);
				if (parameterNameList.Contains(parameterName))
				{
					setDeviceParameter(parameterName);
				}
				else
					writeToConsole("Unknown set setCommand (try help): " + parameterName);
			}
			else
			{
				// Command words are matched without regard to case, for example "TP10" takes ten
				// pictures.
				string alowerCase = command.ToLower();
				switch(alowerCase)
				{
					   	case "test" :
						writeToConsole("This is a test.");
						break;
					case "devices":
						showDevices();
						break;
					case "takepicture":
						takePicture();
						break;
					case "tp":
						takePicture();
						break;
					case "tp10":
						takePicture(10);
						break;
					case "tp100":
						takePicture(100);
						break;
                    case "startstream":
                        StartStreaming();
                        break;
                    case "stopstream":
                        StopStreaming();
                        break;
					case "list":
						ListAndChooseParameter();
						break;
					case "connect":
						writeToConsole("Choose one of the devices:");
						showDevices();
						connectDevice();
						break;
					case "quit":
						quit=true;
						break;
					case "exit":
						quit=true;
						break;	
					// "end" also quits, although the help text does not list it.
					case "end":
						quit=true;
						break;	
					case "help":
						writeToConsole("You whish  :P");
						DisplayPropList(cmdList);
						break;
					default:		
						// Uses the original text, not the lowered one, so typing a parameter name
						// exactly prints its current value.
						if (parameterNameList.Contains(command))
						{
							writeToConsole(imbadaController.getDeviceParameter(connectedCameraName, command).ToString());
						}
						else
							writeToConsole("Unknown command (try help).");
						break;
				
				}
			}
				
		}
		//----------------------------------------------------------------------------------------
		// listAndChooseParameter
		//----------------------------------------------------------------------------------------
		private void ListAndChooseParameter()
		{
			string stringInput;
			uint numberInput=0;

			writeToConsole("The parameters are:");
			// The numbers shown are list positions, which is what the user enters next.
			DisplayCamPropList(parameterNameList);

			writeToConsole("Please enter a number:");				
			stringInput = readFromConsole();
			// When quit interrupted the read, the returned value may be stale or null, so it is
			// not used.
			if (quit) return;
			// An empty line leaves without a message.
			if (stringInput.Length==0) return;
			try 
			{
			// uint.Parse rejects "-1" with OverflowException and text with FormatException; for
			// example, "3" with five names picks the fourth name.
			numberInput = uint.Parse(stringInput);
			if (numberInput < parameterNameList.Count)
				setDeviceParameter((string)(parameterNameList[(int)numberInput]));
			else
				writeToConsole("Error: not a valid input.");
			}
			catch (ArgumentNullException e) {writeToConsole("Error: not a valid input." );}
			catch (FormatException e)		{writeToConsole("Error: not a valid input.");}
			catch (OverflowException e)		{writeToConsole("Error: not a valid input.");}
		}
		//----------------------------------------------------------------------------------------
		// connectDevice
		//----------------------------------------------------------------------------------------
		private void connectDevice()
		{
			string stringInput;
			uint numberInput=0;
			// The list is fetched again here, so the number the user enters refers to this fetch,
			// not to the list printed just before.
			ArrayList deviceList = imbadaController.GetDeviceList();
			stringInput = readFromConsole();
			if (quit) return;
			try
			{
				// An empty line fails to parse and gives the error message.
				numberInput = uint.Parse(stringInput);
			}
			catch (ArgumentNullException e)
			{writeToConsole("Error: not a valid input.");return;}
			catch (FormatException e)
			{writeToConsole("Error: not a valid input.");return;}
			catch (OverflowException e)
			{writeToConsole("Error: not a valid input.");return;}
			if (numberInput < deviceList.Count)
			{
		
				connectedCameraName = (string)(deviceList[(int)numberInput]);
				imbadaController.ConnectDevice(connectedCameraName);
				// Refreshing the names right after connecting makes the new camera's parameters
				// available at once.
				parameterNameList = imbadaController.getParameterNameList(connectedCameraName);
				return;
			}
			writeToConsole("Error: not a valid input.");
		}
		//----------------------------------------------------------------------------------------
		// setDeviceParameter
		//----------------------------------------------------------------------------------------
		private void setDeviceParameter(string parameterName)
		{
			string stringInput;
			int numberInput=0;
			uint optionIndex = 0;
			string optionValue;
			DeviceParameter parameter;
            DeviceParameter oldParameter;

            // The parameter read from the controller is copied with the copy constructor, and only
            // the copy is changed and sent back.
            oldParameter = imbadaController.getDeviceParameter(connectedCameraName, parameterName);
            parameter = new DeviceParameter(oldParameter);
			

			//check the type of the parameter and call the apropriate function
			//depending on the parameter type -  INT
			if (parameter.IsNumericParameter) 
			{
                writeToConsole("Enter new Value (current: " + parameter.ValueInt
                    + ", min: " + parameter.Min
                    + ", max: " + parameter.Max
                    + ", default: " + parameter.NumericDefaultValue.ToString()
                    + ", auto: " + parameter.StatusAutoManual.ToString()
                    + "): ");
                stringInput = readFromConsole();
                if (quit) return;
                if (stringInput.Length == 0)
                    return;
                // Only the exact lower-case words auto or manual are accepted here; any other text
                // is parsed as a number below.
                if (ParameterCommandList.Contains(stringInput))
                {
                    if (stringInput == COMMAND_AUTO)
                    {
                        // Auto and Manual mark which modes the parameter supports;
                        // StatusAutoManual true means auto and false means manual.
                        if (parameter.Auto)
                        {
                            parameter.StatusAutoManual = true;
                            imbadaController.setDeviceParameter(connectedCameraName, parameter);
                        }
                        else
                            writeToConsole("Setting auto is not valid for this parameter.");
                    }
                    else if (stringInput == COMMAND_MANUAL)
                    {
                        if (parameter.Manual)
                        {
                            parameter.StatusAutoManual = false;
                            imbadaController.setDeviceParameter(connectedCameraName, parameter);
                        }
                        else
                            writeToConsole("Setting manual is not valid for this parameter.");
                    }
                    return;
                }
                try
                {
                    // A value such as "2147483648" is larger than Int32 allows and ends in
                    // OverflowException.
                    numberInput = Int32.Parse(stringInput);
                }
                catch (ArgumentNullException)
                { writeToConsole("Error: not a valid input."); return; }
                catch (FormatException)
                { writeToConsole("Error: not a valid input."); return; }
                catch (OverflowException)
                { writeToConsole("Error: not a valid input."); return; }
                // The range check is left to the parameter itself; the console only reports the
                // failure.
                if (parameter.checkParameterValue(numberInput))
                {
                    parameter.ValueInt = numberInput;
                    imbadaController.setDeviceParameter(connectedCameraName, parameter);
                }
                else
                    writeToConsole("Error: not a valid input.");
			}
			//depending on the parameter type - STRING (name lists)
			else
			{
				if (parameter.IsPathParameter)
				{
					writeToConsole("Enter new path for (" + parameter.ParameterName + "):");
					writeToConsole("(current value: " + parameter.ValuePath +")");
					// Unlike numeric values, an empty line is not skipped here and goes to
					// checkParameterValue.
					stringInput = readFromConsole();
					if (quit) return;
					if (parameter.checkParameterValue (stringInput))
					{
						parameter.ValuePath = stringInput;
						imbadaController.setDeviceParameter(connectedCameraName, parameter);
					}
					else 
						writeToConsole("Error: not a valid path input.");
				}
				else
				{
					writeToConsole("Enter number from listed options:");
					DisplayPropList(parameter.ValueNameList);
					writeToConsole("(current value: " + parameter.ValueString +")");
					stringInput = readFromConsole();
					if (quit) return;
					try
					{
						// The number is an index into ValueNameList as printed by DisplayPropList,
						// so "0" picks the first option.
						optionIndex = uint.Parse(stringInput);
					}
					catch (ArgumentNullException)
					{writeToConsole("Error: not a valid input.");return;}
					catch (FormatException)
					{writeToConsole("Error: not a valid input.");return;}
					catch (OverflowException)
					{writeToConsole("Error: not a valid input.");return;}
					if (optionIndex < parameter.ValueNameList.Count)
					{
						optionValue = (string)parameter.ValueNameList[(int)optionIndex];
						// The option text taken from the list is still checked by the parameter
						// before it is stored.
						if (parameter.checkParameterValue(optionValue))
						{
							parameter.ValueString = optionValue;
							imbadaController.setDeviceParameter(connectedCameraName, parameter);
						}
						else
							writeToConsole("Error: not a valid input.");
					}
					else
						writeToConsole("Error: not a valid input.");
				}
			}
		} 
					
		//----------------------------------------------------------------------------------------
		// takePicture
		//----------------------------------------------------------------------------------------
		private void takePicture()
		{
			// Uses whatever camera name is current, including null when nothing is connected.
			imbadaController.GrabImage(connectedCameraName);
		}
		//----------------------------------------------------------------------------------------
		// takePicture
		//----------------------------------------------------------------------------------------
		private void takePicture(int numberOfImages)
		{
			// Called with 10 or 100 by the tp10 and tp100 commands.
			imbadaController.GrabImage(connectedCameraName, numberOfImages);
        }
        //-----------------------------------------------------------------------------------------
        // StartStreaming
        //-----------------------------------------------------------------------------------------
        private void StartStreaming()
        {
            // Like the other pass-through calls, this sends the current camera name without
            // checking it first.
            imbadaController.StartStreaming(connectedCameraName);
        }
        //-----------------------------------------------------------------------------------------
        // StopStreaming
        //-----------------------------------------------------------------------------------------
        private void StopStreaming()
        {
            imbadaController.StopStreaming(connectedCameraName);
        }

		//----------------------------------------------------------------------------------------
		// showDevices
		//----------------------------------------------------------------------------------------
		private void showDevices()
		{
			writeToConsole("Devices:");
			// Each call asks the controller for a fresh device list.
			ArrayList deviceList = imbadaController.GetDeviceList();
			DisplayPropList(deviceList);
		}
		//----------------------------------------------------------------------------------------
		// getCurrentParameterValueString
		//----------------------------------------------------------------------------------------
		private string GetCurrentParameterValueString(string parameterName)
		{
		 // Checks the kinds in a fixed order, numeric then IP then path, and falls back to the
		 // plain string value.
		 DeviceParameter parameter = imbadaController.getDeviceParameter(connectedCameraName, parameterName);
				if (parameter.IsNumericParameter)
					return parameter.ValueInt.ToString();
				else
					if (parameter.IsIp)
						return parameter.ValueIp.ToString();
					else
						if (parameter.IsPathParameter)
							return parameter.ValuePath.ToString();
						else
							return parameter.ValueString;

		}
		//----------------------------------------------------------------------------------------
		// displayPropList
		//----------------------------------------------------------------------------------------
		private void DisplayPropList(ArrayList aList)
		{
			// IndexOf returns the first match, so duplicate entries, or several null entries, are
			// all printed with the first entry's number.
			foreach (object s in aList)
			{			
				if (s == null) 
					writeToConsole( aList.IndexOf(s) + " : null (error)");
				else
					writeToConsole( aList.IndexOf(s) + " : " + s.ToString());
			}

		}
		//----------------------------------------------------------------------------------------
		// displayParameterCammPropList
		//----------------------------------------------------------------------------------------
		private void DisplayCamPropList(ArrayList aList)
		{
			string displayString;
			foreach (object s in aList)
			{	
				
				if (s == null) 
					writeToConsole( aList.IndexOf(s) + " : null (error)");
				else
				{
				 displayString = aList.IndexOf(s) + " : " + s.ToString();
				 // Each line adds the current value, which costs one controller query per
				 // parameter.
				 displayString = displayString + "  (" + GetCurrentParameterValueString(s.ToString()) + ")";
				writeToConsole(displayString);
				}
			}

		}

		/// <summary>
		/// Must run before any parameter edit, because it fills ParameterCommandList; each further
		/// call would add the two words again, which Contains still handles.
		/// </summary>
		private void doSomething()
		{
		  	ParameterCommandList.Add(COMMAND_AUTO);
		  	ParameterCommandList.Add(COMMAND_MANUAL);

			showDevices();

			while (!quit)
			{				
				// A read cut short by quit returns without running a command, so the loop exits at
				// once.
				string command = readFromConsole();
				if (quit) break;
				ExecuteCommand(command);
            }

            // Runs once after the loop ends, whichever command or call set quit.
            imbadaController.CleanUpDevices();
			
				
		}
		#endregion
        #endregion
		#region console event
		//----------------------------------------------------------------------------------------
		// ConsoleEvent
		//----------------------------------------------------------------------------------------
		public event Interfaces.ConsoleEventHandler ConsoleEvent;

        //----------------------------------------------------------------------------------------
        // Fire  ConsoleEvent
        //----------------------------------------------------------------------------------------
		public void FireConsoleEvent(Interfaces.ConsoleEventArgs e)
		{	
			// The constructor always subscribes, so this is null only after
			// ClearConsoleEventHandler.
			if (ConsoleEvent != null)
				ConsoleEvent(this,e);
		}

        //----------------------------------------------------------------------------------------
        // clear  ConsoleEvent
        //----------------------------------------------------------------------------------------
        public void ClearConsoleEventHandler()
        {
            // Also removes the subscription made in the constructor, so later "ReadLineReturn"
            // replies no longer reach readLineReturn and a pending read ends only when quit is
            // set.
            ConsoleEvent = null;
        }

		#endregion

        public void registerForCameraEvent(CameraDeviceEventHandler eventFct)
        {
            // Passes the handler straight to the controller.
            imbadaController.registerForCameraEvent(eventFct);
        }
		#region read write console (to imbadaControllerConsole)
		//----------------------------------------------------------------------------------------
		// writeToConsole
		//----------------------------------------------------------------------------------------
		private void writeToConsole(string aConsoleString)
		{
			Interfaces.ConsoleEventArgs args = new Interfaces.ConsoleEventArgs();
			// The host tells output apart from read requests by this EventType string.
			args.EventType ="WriteLine";
			args.EventMessage = aConsoleString;
			FireConsoleEvent(args);
			
		}
		//----------------------------------------------------------------------------------------
		// readFromConsole
		//----------------------------------------------------------------------------------------
		private string readFromConsole()
		{
			string stringReadLineReturnValue="";

			// Clearing the flag before firing lets a reply that arrives during FireConsoleEvent
			// itself, on the same thread, still end the wait at once.
			readLineReturn = false;

			Interfaces.ConsoleEventArgs args = new Interfaces.ConsoleEventArgs();
			args.EventType ="ReadLine";
			// The host answers ReadLine by firing ConsoleEvent back with type "ReadLineReturn";
			// ConsoleEventHappened sets the flag this loop waits on, so it must be cleared before
			// firing, as done above.
			FireConsoleEvent(args);
	
			// Polls every 100 ms; when quit is set from another thread, for example by
			// stopConsole, the wait ends without a reply.
			while ((readLineReturn==false) && (quit==false))			
				System.Threading.Thread.Sleep(100);


			// Without a new reply this is the previous line read, or null if none has arrived yet.
			stringReadLineReturnValue = readLineReturnValue;

			return stringReadLineReturnValue;
		}
		#endregion read write console (to imbadaControllerConsole)
	}
		
}
