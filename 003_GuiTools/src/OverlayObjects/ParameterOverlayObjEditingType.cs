/*
 * An application parameter holding one EditingTypes value and a default, with its list of allowed
 * choices taken from the enum's names when the object is created.
 */
using System;
using System.Xml.Serialization;
using ElbeRen.ApplicationParameters;

namespace GuiTools.OverlayObjects
{
    public class ParameterOverlayObjEditingType : ApplicationParameterEnumBase
    {
        string[] possibleValues = Enum.GetNames(typeof(OverlayObj.EditingTypes));
        private OverlayObj.EditingTypes defaultValue;
        private OverlayObj.EditingTypes value;

        public string[] PossibleValues
        {
            get { return possibleValues; }
            // Any assigned value is discarded, so the list always matches the enum's names.
            set { }
        }
        public OverlayObj.EditingTypes Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public OverlayObj.EditingTypes DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }
    }
}
