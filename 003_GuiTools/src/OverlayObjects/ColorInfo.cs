/*
 * Wraps a Color so it can go through XmlSerializer. The Color property is ignored, and
 * TheColorNumber writes either the color's name or its ARGB number.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace GuiTools.OverlayObjects
{
    public class ColorInfo
    {
        private Color theColor;

        public ColorInfo()
        {
        }

        public ColorInfo(Color theColor)
        {
            this.theColor = theColor;
        }

        [XmlIgnore]
        public Color TheColor
        {
            set
            {
                theColor = value;
            }
            get
            {
                return theColor;
            }
        }

        /// <summary>
        /// The runtime type picks the element, so Color.Red is written as ColorName "Red", and the
        /// unnamed Color.FromArgb(255, 0, 0) is written as ColorNumber -65536. On reading, a value
        /// of any other type leaves the color unchanged.
        /// </summary>
        [XmlElement(ElementName = "ColorNumber", Type = typeof(int))]
        [XmlElement(ElementName = "ColorName", Type = typeof(string))]
        public object TheColorNumber
        {
            set
            {
                if (value is int)
                {
                    TheColor = Color.FromArgb((int)value);                    
                }
                else if (value is string)
                {
                    TheColor = Color.FromName((string)value);
                } 
            }
            get
            {
                if (TheColor.IsNamedColor)
                {
                    return TheColor.Name;
                }
                else
                {
                    return TheColor.ToArgb();
                }
            }
        }
    }
  
}
