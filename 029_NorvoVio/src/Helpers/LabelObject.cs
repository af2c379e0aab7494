/*
 * Plain holder for three settable strings: a lab id, a sample id and text.
 */
using System;

namespace NorvoVio.Helpers
{
    public class LabelObject
    {
        public LabelObject()
        {
            
        }

        public String LabId { get; set; }
        public String SampleId { get; set; }
        public String Text { get; set; }
    }
}
