/*
 * Draws a text string at the scaled location using its own font, brush and StringFormat. Only the
 * position goes through the transform; the font size stays the same at every scale. The defaults
 * are empty text, black, Arial at size 8 and a default StringFormat.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GuiTools.OverlayObjects
{
    public class OverlayObjString : OverlayObj
    {
        private string text = "";
        private Brush textBrush = new SolidBrush(Color.Black);
        private Font textFont = new Font("Arial",8);
        private StringFormat strFormat = new StringFormat();

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public Font TextFont
        {
            get { return textFont; }
            set { textFont = value; }

        }

        public Brush TextBrush
        {
            get { return textBrush; }
            set { textBrush = value; }
        }

        public StringFormat StrFormat
        {
            get { return strFormat; }
            set { strFormat = value; }
        }

        public override void DrawObject(Graphics aGraphics, OverlayObjTransform aScaleTrans)
        {
            //Scale point
            PointF scaledLocaiton = aScaleTrans.scalePointF(Location);
            //draw string
            aGraphics.DrawString(text, textFont, textBrush, scaledLocaiton, strFormat);
            // Base drawing runs after the text, so anything it draws lies on top.
            base.DrawObject(aGraphics, aScaleTrans);
        }

        public override void InteractiveDrawing(Graphics graphic, List<PointF> points, System.Drawing.Point point)
        {
            throw new NotImplementedException();
        }

        public override bool IsInteractiveDrawingFinished(List<PointF> points, OverlayObjTransform aScaleTrans)
        {
            throw new NotImplementedException();
        }
    }
}
