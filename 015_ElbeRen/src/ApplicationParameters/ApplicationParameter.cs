/*
 * Defines typed application parameters that each carry a comment and a units string alongside a
 * value. ParameterString and ParameterBool expose that value as an object through the abstract
 * ApplicationParameter, so callers can read and write it without knowing the type. ParameterInt,
 * ParameterListInt and ParameterColor derive straight from ApplicationParameterBase and expose
 * typed Value properties instead. ParameterColor keeps a name string and the Color parsed from it
 * in step on every set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace ElbeRen.ApplicationParameters
{
    public class ApplicationParameterBase
    {
        public string Comment = string.Empty;
        public string Units = string.Empty;
    }

    public abstract class ApplicationParameter : ApplicationParameterBase
    {
        public abstract Object Value { get; set; }
    }

    public class ApplicationParameterEnumBase : ApplicationParameterBase
    { }

    public class ParameterString : ApplicationParameter
    {
        private string value = string.Empty;

        public override Object Value
        {
            get
            {
                return value;
            }
            set
            {
                // The cast accepts null, but any non-string object throws InvalidCastException.
                this.value = (string)value;
            }
        }
    }

    public class ParameterInt : ApplicationParameterBase
    {
        private int value;

        public int Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }
    }

    public class ParameterListInt : ApplicationParameterBase
    {
        /// <summary>
        /// Starts as null until a list is assigned, and the assigned list is stored as the same
        /// instance.
        /// </summary>
        private List<int> value;

        public List<int> Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }
    }

    public class ParameterBool : ApplicationParameter
    {
        private bool value;

        public override Object Value
        {
            get
            {
                return value;
            }
            set
            {
                // Unboxing throws NullReferenceException on null and InvalidCastException on
                // anything that is not a boxed bool.
                this.value = (bool)value;
            }
        }
    }

    public class ParameterColor : ApplicationParameterBase
    {
        private string possibleValues = "Get possible values from: http://samples.msdn.microsoft.com/workshop/samples/author/dhtml/colors/ColorTable.htm";
        private string value = string.Empty;
        /// <summary>
        /// Stays Color.Empty until Value is first set, so GetColor returns Empty before then.
        /// </summary>
        private Color theColor = Color.Empty;
        private string defaultValue = Color.Red.ToString();

        public string PossibleValues
        {
            get
            {
                return possibleValues;
            }
            set
            {
            }
        }

        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
                // Color.FromName does not throw on an unknown name; it returns a color whose ARGB
                // components are all zero, so GetColor then gives a transparent black.
                this.theColor = Color.FromName(value);
            }
        }

        public string DefaultValue
        {
            get
            {
                return defaultValue;
            }
            set
            {
                this.defaultValue = value;
            }
        }

        public Color GetColor()
        {
            return this.theColor;
        }
    }
}
