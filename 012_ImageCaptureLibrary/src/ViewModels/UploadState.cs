/*
 * A plain data record that pairs a sample id and its data with a well position.
 */
using FecpakG2DataSync.Entities;

namespace ImageCaptureLibrary.ViewModels
{
    public class UploadState
    {
        public int SampleId { get; set; }
        public MeldatroData Data { get; set; }
        public int WellPosition { get; set; }
    }
}
