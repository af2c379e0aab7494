/*
 * Describes one camera request. Its Types value is fixed at construction. Optional public fields
 * carry the camera name, the parameter name and value, the media type, the resolution, and the
 * blocking and timeout settings; the caller fills these in as the request needs.
 */
using ElbeRen;
using LanviZa;

namespace IxvoTra.Camera
{
    public class CameraCommand
    {
        public enum Types
        {
            Unknown,
            Setup,
            Connect,
            Close,
            GetDeviceNameList,
            GetParameterList,
            GetDeviceParameter,
            SetDeviceParameter,
            ChangeMediaType,
        }

        private readonly Types type;

        public string CameraName;
        public string ParameterName;
        public DeviceParameter Parameter;
        public int MediaType;

        public bool Blocking = true;
        public int Timeout = -1;

        public MicroscopeCamera.CameraResolutions CameraResolution = MicroscopeCamera.CameraResolutions.Unknown;

        public CameraCommand(Types atype)
        {
            type = atype;
        }

        public Types Type
        {
            get { return type; }
        }

        /// <summary>
        /// Starts with the type and appends only the fields that differ from their defaults. For
        /// example, Connect with CameraName A and Timeout 500 gives "Connect CameraName: A Timeout:
        /// 500".
        /// </summary>
        public override string ToString()
        {
            string s = type.ToString();
            if (!string.IsNullOrEmpty(CameraName))
            {
                s += " CameraName: " + CameraName;
            }
            if (!string.IsNullOrEmpty(ParameterName))
            {
                s += " ParameterName: " + ParameterName;
            }
            // The cast to object makes this a plain reference test, so any == operator that
            // DeviceParameter overloads is bypassed.
            if ((object)Parameter != null)
            {
                s += " Parameter: " + Parameter;
            }
            if (!Blocking)
            {
                s += " Blocking: " + Blocking;
            }
            if (Timeout != -1)
            {
                s += " Timeout: " + Timeout;
            }
            return s;
        }

    }
}
