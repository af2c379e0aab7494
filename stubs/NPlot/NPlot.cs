// Stand-in for the NPlot charting library, which NuGet does not serve. Holds only what
// 004_ImageProcessing (Histogram.GetHistogramPlot) and 003_GuiTools (ImbadaPlot) call:
// a histogram plot of bars over a start/step abscissa, axes with a world range, and a
// WinForms surface that draws them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace NPlot
{
    /// <summary>Something a plot surface can draw inside its axes.</summary>
    public interface IDrawable
    {
        void Draw(Graphics g, PhysicalAxis xAxis, PhysicalAxis yAxis);
    }

    /// <summary>Abscissa values start, start + step, start + 2 step, ...</summary>
    public class StartStep
    {
        public StartStep(double start, double step)
        {
            Start = start;
            Step = step;
        }

        public double Start { get; set; }
        public double Step { get; set; }
    }

    /// <summary>A world range of one axis.</summary>
    public class Axis
    {
        public Axis(double worldMin, double worldMax)
        {
            WorldMin = worldMin;
            WorldMax = worldMax;
        }

        public double WorldMin { get; set; }
        public double WorldMax { get; set; }
        public string Label { get; set; }
    }

    /// <summary>An axis laid onto a pixel span: maps world values to pixels.</summary>
    public class PhysicalAxis
    {
        public PhysicalAxis(Axis axis, float physicalMin, float physicalMax)
        {
            Axis = axis;
            PhysicalMin = physicalMin;
            PhysicalMax = physicalMax;
        }

        public Axis Axis { get; private set; }
        public float PhysicalMin { get; private set; }
        public float PhysicalMax { get; private set; }

        /// <summary>
        /// Returns one coordinate along the span, and PhysicalMin when the world range is empty;
        /// NPlot's PhysicalAxis lies between two points and returns a PointF.
        /// </summary>
        public float WorldToPhysical(double value, bool clip)
        {
            double span = Axis.WorldMax - Axis.WorldMin;
            double t = span == 0 ? 0 : (value - Axis.WorldMin) / span;
            if (clip)
                t = Math.Max(0, Math.Min(1, t));
            return (float)(PhysicalMin + t * (PhysicalMax - PhysicalMin));
        }
    }

    /// <summary>The legend of a surface (not drawn by this stand-in).</summary>
    public class Legend
    {
    }

    /// <summary>Bars of the ordinate values at the abscissa positions.</summary>
    public class HistogramPlot : IDrawable
    {
        public object OrdinateData { get; set; }
        public object AbscissaData { get; set; }
        public bool Filled { get; set; }
        public float BaseWidth { get; set; } = 1.0f;
        public Color Color { get; set; } = Color.Black;

        public double[] GetOrdinates()
        {
            List<double> values = new List<double>();
            if (OrdinateData is IEnumerable)
                foreach (object o in (IEnumerable)OrdinateData)
                    values.Add(Convert.ToDouble(o));
            return values.ToArray();
        }

        public double[] GetAbscissae()
        {
            double[] y = GetOrdinates();
            double[] x = new double[y.Length];
            if (AbscissaData is StartStep)
            {
                StartStep ss = (StartStep)AbscissaData;
                for (int i = 0; i < x.Length; i++)
                    x[i] = ss.Start + i * ss.Step;
            }
            else if (AbscissaData is IEnumerable)
            {
                int i = 0;
                foreach (object o in (IEnumerable)AbscissaData)
                {
                    if (i >= x.Length) break;
                    x[i++] = Convert.ToDouble(o);
                }
            }
            else
            {
                for (int i = 0; i < x.Length; i++)
                    x[i] = i;
            }
            return x;
        }

        /// <summary>Distance between neighbouring abscissae, 1 for a single bar.</summary>
        public double BarStep()
        {
            double[] x = GetAbscissae();
            return x.Length > 1 ? Math.Abs(x[1] - x[0]) : 1.0;
        }

        public Axis SuggestXAxis()
        {
            double[] x = GetAbscissae();
            if (x.Length == 0) return new Axis(0, 1);
            double half = BarStep() / 2;
            double min = double.MaxValue, max = double.MinValue;
            foreach (double v in x) { min = Math.Min(min, v); max = Math.Max(max, v); }
            return new Axis(min - half, max + half);
        }

        public Axis SuggestYAxis()
        {
            double[] y = GetOrdinates();
            double min = 0, max = 0;
            foreach (double v in y) { min = Math.Min(min, v); max = Math.Max(max, v); }
            if (max == min) max = min + 1;
            return new Axis(min, max);
        }

        public void Draw(Graphics g, PhysicalAxis xAxis, PhysicalAxis yAxis)
        {
            double[] x = GetAbscissae();
            double[] y = GetOrdinates();
            double halfWidth = BarStep() * BaseWidth / 2;
            using (Brush brush = new SolidBrush(Color))
            using (Pen pen = new Pen(Color))
            {
                for (int i = 0; i < y.Length; i++)
                {
                    float left = xAxis.WorldToPhysical(x[i] - halfWidth, true);
                    float right = xAxis.WorldToPhysical(x[i] + halfWidth, true);
                    float top = yAxis.WorldToPhysical(y[i], true);
                    float bottom = yAxis.WorldToPhysical(0, true);
                    RectangleF bar = RectangleF.FromLTRB(Math.Min(left, right), Math.Min(top, bottom),
                        Math.Max(left, right), Math.Max(top, bottom));
                    if (Filled)
                        g.FillRectangle(brush, bar);
                    else
                        g.DrawRectangle(pen, bar.X, bar.Y, bar.Width, bar.Height);
                }
            }
        }
    }
}
