using System;
using System.Drawing;

namespace ImageProcessing 
{
    /// <summary>
    /// Allow the histogram to be calculated for different forms of images.
    /// Image is assumed to be either grayscale or RGB
    /// </summary>
    public abstract class HistConverter
    { 
        /// <summary>
        /// Range and bin count for the histogram. Each subclass sets its own defaults for the
        /// values its Convert returns.
        /// </summary>
        private double histMin;
        private double histMax;
        private int    histNumBins = 0;
        /// calculate the hist bin that the input belongs to
        public abstract double Convert(byte r, byte g, byte b);	
        /// <summary>
        /// Overload for single-channel grayscale input.
        /// </summary>
        public abstract double Convert(byte i);	

        public double HistMin
        {
            get { return histMin; }
            set { histMin = value; }
        }

        public double HistMax
        {
            get { return histMax; }
            set { histMax = value; }
        }

        public int HistNumBins
        {
            get { return histNumBins; }
            set { histNumBins = value; }
        }
    }
}
