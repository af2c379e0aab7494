namespace LanviZa.Interfaces.SerialPort
{
    /// <summary>
    ///     Both directions of a serial line as line queues: "In" towards the device, "Out" from it.
    /// </summary>
    public interface ISerialBuffer
    {
        int InBytesToRead { get; }

        int OutBytesToRead { get; }

        void WriteIn(object message);

        void WriteLineIn(object message);

        void WriteLineIn();

        void WriteOut(object message);

        void WriteLineOut(object message);

        void WriteLineOut();

        string ReadLineIn();

        string ReadLineOut();

        void DiscardOutBuffer();
    }
}
