/*
 * Lets a SolidBrush go through XmlSerializer by ignoring the brush itself and writing only its
 * color through ColorInfo.
 */
using System.Drawing;
using System.Xml.Serialization;

namespace GuiTools.OverlayObjects
{
    public class SolidBrushInfo
    {
        private SolidBrush theBrush;

        public SolidBrushInfo()
        {
        }

        public SolidBrushInfo(SolidBrush theBrush)
        {
            this.theBrush = theBrush;
        }

        [XmlIgnore]
        public SolidBrush TheBrush
        {
            set
            {
                theBrush = value;
            }

            get
            {
                return theBrush;
            }
        }
        
        public ColorInfo BrushColor
        {
            get
            {
                // With no brush set, the getter returns null, so no color element is written.
                return theBrush == null ? null : new ColorInfo(theBrush.Color);
            }
            set
            {
                // Reading replaces the brush with a new SolidBrush of the stored color.
                theBrush = new SolidBrush(value.TheColor);
            }
        }
    }
  
}
