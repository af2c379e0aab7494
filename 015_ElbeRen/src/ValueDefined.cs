using System;

namespace ElbeRen
{
    /// <summary>
    /// A value of a fixed type together with whether it has been set (a device parameter's
    /// default, for example).
    /// </summary>
    [Serializable]
    public class ValueDefined
    {
        private readonly Type valueType;
        private object value;
        private bool isDefined;

        public ValueDefined(Type aValueType)
        {
            valueType = aValueType;
        }

        public Type ValueType
        {
            get { return valueType; }
        }

        public bool IsDefined
        {
            get { return isDefined; }
        }

        /// <summary>
        /// Setting converts the value to the type given at construction.
        /// </summary>
        public object Value
        {
            get { return value; }
            set
            {
                this.value = value == null ? null : Convert.ChangeType(value, valueType);
                isDefined = value != null;
            }
        }

        public override string ToString()
        {
            return isDefined ? Convert.ToString(value) : "undefined";
        }
    }
}
