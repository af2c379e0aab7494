using System.Drawing;

namespace LanviZa.Simulator.Properties
{
    /// <summary>
    /// Images shipped with the simulator.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// A sample well image, returned as a new Bitmap on each call.
        /// </summary>
        internal static Bitmap sampleimage
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("LanviZa.Simulator.Properties.sampleimage.jpg"))
                using (var image = new Bitmap(stream))
                {
                    // A Bitmap read from a stream needs that stream for its whole life, so a copy is returned.
                    return new Bitmap(image);
                }
            }
        }
    }
}
