using System;
using System.Collections;
using System.Net;
using System.IO;


namespace ElbeRen
{
	/// <summary>
	/// Parameter abstraction for generic device types
	/// </summary>
	public class DeviceParameter
	{
	
		private string parameterName;
		private bool present;
		private bool onePush;
		private bool readout;
		private bool onoff;
		private bool auto;
		private bool manual;
		private bool statusPresent;
		private bool statusOnePush;
		private bool statusOnOff;
		private bool statusAutoManual;
		private string units;

		private string valuePath;
	
		public bool IsPathParameter
		{ 
			get { return isPathParameter;}
			set { isPathParameter = value;}
		}
		private bool isPathParameter;
		public bool Present
		{ 
			get { return present;}
			set { present = value;}
		}
		public bool OnePush
		{ 
			get { return onePush;}
			set { onePush = value;}
		}
		public bool Readout
		{ 
			get { return readout;}
			set { readout = value;}
		}
		public bool Onoff
		{ 
			get { return onoff;}
			set { onoff = value;}
		}


		public bool StatusPresent
		{ 
			get { return statusPresent;}
			set { statusPresent = value;}
		}
		public bool StatusOnePush
		{ 
			get { return statusOnePush;}
			set { statusOnePush = value;}
		}
		public bool StatusOnOff
		{ 
			get { return statusOnOff;}
			set { statusOnOff = value;}
		}
		public bool StatusAutoManual
		{ 
			get { return statusAutoManual;}
			set { statusAutoManual = value;}
		}

		public string Units
		{ 
			get { return units;}
			set { units = value;}
		}

		public string ValuePath
		{ 
			get { return valuePath;}
			set { valuePath = value;}
		}

		private bool isIP;
		public bool IsIp
		{ 
			get { return isIP;}
			set { isIP = value;}
		}
		private string valueIP;
		public string ValueIp
		{ 
			get { return valueIP;}
			set { valueIP = value;}
		}
		/// <summary>
		/// The default value starts out typed as Int32, matching the int ValueInt, Min and Max.
		/// </summary>
		ValueDefined numericDefaultValue=new ValueDefined(typeof(System.Int32));


		/// <summary>
		/// Hold the array of strings as the different values the parameter can take.
		/// For example a parameter of the type "command_id" can contain an array of
		/// ["querie","get config","write config", "user_defined"].
		/// </summary>
		ArrayList valueNameList= new ArrayList();


		/// <summary>
		/// Empty constructor.
		/// </summary>
		public DeviceParameter()
		{
		}
		/// <summary>
		/// Constructore with a the name of the parameter.
		/// </summary>
		/// <param name="parameterName">The name of the parameter.</param>
		public DeviceParameter(string parameterName)
		{	
			// Only the name is set here. All flags start false, Min, Max and ValueInt start at 0,
			// and the option list is empty until filled.
			this.parameterName=parameterName;
		}


		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="aParameter">The parameter to copy from.</param>
		public DeviceParameter(DeviceParameter aParameter)
		{
			this.parameterName=aParameter.ParameterName;
			this.isNumericParameter=aParameter.IsNumericParameter;

			this.valueInt=aParameter.ValueInt;
			// NumericDefaultValue is assigned by reference, so the copy and the source share one
			// ValueDefined instance.
			this.numericDefaultValue=aParameter.NumericDefaultValue;
			this.max=aParameter.Max;
			this.min=aParameter.Min;
			this.valueString=aParameter.ValueString;

			if (aParameter.ValueNameList!=null)
			{
				// The list is cloned so that adding to or removing from the copy's options leaves
				// the source unchanged. The clone is shallow, so the option objects themselves are
				// shared.
				valueNameList=(ArrayList)aParameter.ValueNameList.Clone();
			}
			this.manual=aParameter.Manual;
			this.auto=aParameter.Auto;
			this.statusAutoManual=aParameter.StatusAutoManual;
			this.statusOnePush=aParameter.StatusOnePush;
			this.statusOnOff=aParameter.StatusOnOff;
			this.statusPresent=aParameter.StatusPresent;
			this.onePush=aParameter.OnePush;
			this.onoff=aParameter.Onoff;
			this.present=aParameter.Present;
			this.readout=aParameter.Readout;
			this.valuePath=aParameter.ValuePath;
			this.isPathParameter=aParameter.IsPathParameter;
			this.units=aParameter.Units;
			this.isIP=aParameter.IsIp;
			this.valueIP=aParameter.ValueIp;
		}
		#region NumericalType

		/// <summary>
		/// Boolean flag to tell if the parameter is numeric type or not.
		/// </summary>
		bool isNumericParameter;


		/// <summary>
		/// Getter for the parameter name.
		/// </summary>
		public string ParameterName
		{
			get {return parameterName;}
		}



		/// <summary>
		/// Does the parameter support auto mode.
		/// </summary>
		public bool Auto
		{
			get {return auto;} set {auto=value;}
		}
		
		/// <summary>
		/// Does the parameter supprot manual mode.
		/// </summary>
		public bool Manual
		{
			
			get {return manual;}
			set {manual=value;}
		}

		/// <summary>
		/// Getter and setter for the isNumericParameter flag.
		/// </summary>
		public bool IsNumericParameter
		{ get{return isNumericParameter;}
		set{isNumericParameter=value;}
		}



		/// <summary>
		/// The default value for the parameter.
		/// </summary>
		public ValueDefined NumericDefaultValue
		{
			get{return numericDefaultValue;}
			set{numericDefaultValue=value;}
		}

		/// <summary>
		/// The value of the parameter.
		/// </summary>
		int valueInt;

		/// <summary>
		/// Getter and setter for the integer value.
		/// </summary>
		public int ValueInt
		{
			get{return valueInt;}
			set{valueInt=value;}
		}

		/// <summary>
		/// The minimum value of the integer value for the parameter.
		/// </summary>
		int min;

		/// <summary>
		/// Getter and setter for the min value.
		/// </summary>
		public int Min
		{
			get
			{
				return min;
			}
			set
			{
				min=value;
			}
		}

		/// <summary>
		/// The maximum value of the parameter.
		/// </summary>
		int max;

		/// <summary>
		/// Getter and setter for the max value.
		/// </summary>
		public int Max
		{
			get
			{
				return max;
			}
			set
			{
				max=value;
			}
		}


		/// <summary>
		/// Checks the new value of the parameter to see if it is within the max and min values.
		/// </summary>
		/// 
		/// <param name="newValue">The new value.</param>
		/// 
		/// <returns>True if the value within the max-min range.</returns>
		public bool checkParameterValue(int newValue)
		{
			// Both limits are inclusive: with min 0 and max 100, both 0 and 100 pass and 101
			// fails. If min is greater than max, every value fails.
			if (newValue>max | newValue<min)
			{
				// An out-of-range value is raised as NotCritical, while an unknown option or
				// missing path is raised as UserInfo.
				MessageHandler.Instance.RaiseMessage(
					MessageHandler.MessageEventTypes.NotCritical,"Parameter out of range: "+
					newValue.ToString()+" min: "+min+" max: "+max);
				return false;
			}
			return true;
		}
		#endregion



		#region LogicalTypes

		/// <summary>
		/// Getter and setter for the valuNameList.
		/// </summary>
		public ArrayList ValueNameList
		{
			get{return valueNameList;}
			set{valueNameList=value;}
		}
		
		/// <summary>
		/// The string value of the parameter.
		/// </summary>
		string valueString;
		
		/// <summary>
		/// Getter and setter for the string valeu.
		/// </summary>
		public string ValueString
		{
			get{return valueString;}
			set{valueString=value;}
		}

		/// <summary>
		/// Checks that the new valueName is the valueNameList and thus an acceptable value for the parameter.
		/// </summary>
		/// 
		/// <param name="newValueName">The new valueName.</param>
		/// 
		/// <returns>true if the valuName is in the array of valid values for the parameter.</returns>
		public bool checkParameterValue(string newValueName)
		{
			// The path check comes first and returns on every outcome, so a path parameter never
			// consults ValueNameList, whatever the list holds.
			if(isPathParameter)
			{
				if(Directory.Exists(newValueName))
				{
					return true;
				}
				MessageHandler.Instance.RaiseMessage(
					MessageHandler.MessageEventTypes.UserInfo,
					"Path does not exist.");
				return false;

			} if(isIP)
			{
				try
				{
					IPAddress.Parse(newValueName);
				}
				catch(Exception)
				{
					MessageHandler.Instance.RaiseMessage(
						MessageHandler.MessageEventTypes.UserInfo,
						"Not a valid parameter IP address: "+this.ToString());
					return false;
				}
				return true;
			}

			// Contains compares with Equals, so the match is case-sensitive and exact: "Get
			// Config" is rejected when the list holds "get config". A null argument is accepted
			// only if the list holds a null entry.
			if (ValueNameList.Contains(newValueName))
			{
				return true;
			}
				MessageHandler.Instance.RaiseMessage(
					MessageHandler.MessageEventTypes.UserInfo,
					"Not a valid parameter setting: "+ToString());
			return false;
		}





		
		/// <summary>
		/// Checks the parameter according to dependent on its type.
		/// </summary>
		/// <returns>True if the parameter is a valid instance.</returns>
		public bool checkParameterValue()
		{
			// Numeric parameters are checked against Min and Max only. All other parameters are
			// checked against ValueNameList using ValueString, so path parameters go through the
			// list check here too.
			if (IsNumericParameter)
			{
				if (ValueInt>Max | ValueInt<Min)
				{
					MessageHandler.Instance.RaiseMessage(
						MessageHandler.MessageEventTypes.NotCritical,"Parameter out of range: "+
						ValueInt.ToString()+" min: "+Min+" max: "+Max);
					return false;
				}
				return true;
			}

			// An empty ValueNameList rejects every non-numeric value.
			if (ValueNameList.Contains(ValueString))
			{
				return true;
			}
			MessageHandler.Instance.RaiseMessage(
				MessageHandler.MessageEventTypes.UserInfo,
				"Not a valid parameter setting: "+ToString());
			return false;
		}


		#endregion

		/// <summary>
		/// Used for debugging purposes and writing to log files.
		/// </summary>
		/// 
		/// <returns>A string decribing the parameter.</returns>
		public override string ToString() 
		{ 
			// ToString is used for logs and in the validation messages, so changes to its layout
			// show up in those messages.
			string retVal=(parameterName);
			if (isNumericParameter)
			{
				retVal+=": (value: "+valueInt;
				// Units are appended only when set, so a parameter without units shows the bare
				// value.
				if (!String.IsNullOrEmpty(units))
				{
					retVal+="["+Units+"]";
				}
				retVal+=", min: "+min;
				retVal+=", max: "+max;
				// The "auto" shown here is the StatusAutoManual state, not the Auto capability
				// flag.
				retVal+=", auto: "+statusAutoManual;
				retVal+=(")");
			}
			else
			{

				if (isPathParameter)
				{
					// A path parameter reports only ValuePath, not ValueString or the option list.
					retVal+=": "+valuePath;
				}
				else
				{
					retVal+=": (value: "+valueString;
					
					if (!String.IsNullOrEmpty(units))
					{
						retVal+="["+Units+"]";
					}
					
					// Every option is preceded by ", ", so the list prints as "( , a, b))".
					// Options are read as strings, and a non-string entry in ValueNameList throws
					// an InvalidCastException here.
					retVal+=", ( ";
					foreach (string name in valueNameList)
					{
						retVal+=", "+name;
					}
					retVal+="))";
				}
				
			}
			
			return retVal;
		}
	}
}
