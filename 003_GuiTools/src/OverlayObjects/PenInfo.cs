/*
 * Stores a pen's color and width in XML-friendly form, with the color going through ColorInfo, and
 * builds a new Pen from them on request.
 */
using System.Drawing;
using System.Xml.Serialization;

namespace GuiTools.OverlayObjects
{
    public class PenInfo
    {
        private Color penColor;

        public PenInfo()
        {
        }
        
        /// <summary>
        /// Only Color and Width are copied, so other pen settings such as dash style are not kept.
        /// </summary>
        public PenInfo(Pen aPen)
        {
            penColor = aPen.Color;
            Width = aPen.Width;
        }

        public float Width { get; set; }

        [XmlIgnore]
        public Color PenColor
        {
            get
            {
                return penColor;
            }
            set
            {
                penColor = value;
            }
        }


        /// <summary>
        /// The color is exposed as a ColorInfo so XmlSerializer can write it, and a fresh wrapper
        /// is built on each get.
        /// </summary>
        public ColorInfo PenColorInfo
        {
            get
            {
                ColorInfo aPenColorInfo = new ColorInfo(PenColor);
                return aPenColorInfo;
            }
            set
            {
                ColorInfo aPenColorInfo = value;
                PenColor = aPenColorInfo.TheColor;
            }
        }

        /// <summary>
        /// Returns a new Pen on each call, which the caller owns.
        /// </summary>
        public Pen GetPen()
        {
            Pen aPen = null;
            aPen = new Pen(penColor);
            aPen.Width = Width;

            return aPen;
        }
    }
}
