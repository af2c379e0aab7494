/*
 * Byte port contract: open, close, read into a buffer at an offset, write, and report pending
 * bytes.
 */
namespace ElbeRen.Interfaces
{
    public interface INorrotraPort
    {
        void OpenPort();
        void ClosePort();
        void Read(byte[] data, int offset, int count);
        void Write(byte[] data);
        int BytesToRead { get; }
    }
}
