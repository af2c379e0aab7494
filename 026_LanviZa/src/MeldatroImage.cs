/*
 * Describes one captured frame: the bitmap with the camera and cassette stepper positions,
 * illumination level and motion states. ToString summarises it for logs.
 */
using System.Drawing;

namespace LanviZa
{
    public class MeldatroImage
    {
        public Bitmap Image;
        /// <summary>
        /// -1 marks an intensity that was never set; simulated images use 255.
        /// </summary>
        public int IlluminationIntensity = -1;

        public int CameraStepperPosition;
        public int CassetteStepperPosition;
        public MeldatroConstants.CassetteStates CassetteState;
        public MeldatroConstants.CameraDriveStates CameraState;
       
        public override string ToString()
        {
            string aString = "Image: ";
            if (Image == null)
            {
                aString += "null ";
            }
            else
            {
                // Only the bitmap's size is written, for example "[640x480]", never its pixels.
                aString += "["+Image.Width + "x" + Image.Height+"]";
            }
            aString += " CameraStepperPosition: " + CameraStepperPosition.ToString(); ;
            aString += " CassetteStepperPosition: " + CassetteStepperPosition.ToString();
            aString += " IlluminationIntensity: " + IlluminationIntensity.ToString();
            return aString;
        }
    }
}
