/*
 * A console program that runs one of three serial-port exercises, picked by the fixed mode value:
 * raw traffic logging through SerialPortLogger, frame receiving through PackageReader, or sending
 * built SamplePackage frames and typed text. Each mode blocks on console input, then stops its
 * logger, reader or port before Main closes the MessageHandler.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO.Ports;




namespace ElbeRen.IO
{
    class Program
    {
        enum mode
        {
            serialLogging,
            testReading,
            testWriting
        };




        static void Main(string[] args)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "*********************");
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Test IO started.");

            // Fixed here, so only the testReading branch runs unless this value is changed.
            Program.mode mode = Program.mode.testReading;

            switch (mode)
            {
                case Program.mode.serialLogging:
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "*********************");
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Press return to EXIT.");
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "*********************");
                    // SerialPortLogger splits a path into a directory and a bare file name. The
                    // timestamp and suffixes are added when StartLogger runs.
                    SerialPortLogger logger = new SerialPortLogger(".//testLog.txt");
                    logger.StartLogger();
                    Console.ReadLine();
                    logger.StopLogger();
                    break;
                }
                case Program.mode.testReading:
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "*********************");
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Press return to EXIT.");
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "*********************");
                    PackageReader reader = new PackageReader();
                    ((NorrotraSerialPort)reader.NorrotraPort).LoadSettinsFromFile("");
                    // No ioEvent handler is registered, so received frames only show up in verbose
                    // messages and in the log files.
                    reader.StartReading();
                    Console.ReadLine();
                    reader.StopReading();
                    break;
                }
                case Program.mode.testWriting:
                {
                    //set port data
                    NorrotraSerialPort port = new NorrotraSerialPort("");

                    //sample package data
                    int b = 123;
                    // Packet2Data writes the stall number in base 16 behind a '1'. 234 gives
                    // 234/16 = 14, so byte 62 ('>'), and 234%16 = 10, so byte 58 (':').
                    // Data2Packet turns them back into (62-48)*16 + (58-48) = 234.
                    int bn = 234;
                    string cID = "1234";
                    string cT = "23456";

                    port.LoadSettinsFromFile("");
                    port.OpenPort();
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Test writing " + port.ToString() + ".");
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Type end to stop, press return to send package.");
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Type any garble and press return to send garble.");

                    String str = "";
                    while (str != "end")
                    {

                        //Test writing data
                        SamplePackage pkg = new SamplePackage();

                        // Bail goes up by one on each pass, starting at 124.
                        pkg.Bail = ++b;
                        pkg.BailNumber = bn;
                        pkg.CowID = cID;
                        pkg.CowTag = cT;
                        // Written as two decimal digit bytes, '9' and '9'.
                        pkg.FeedBail = 99;
                        ArrayList tempData = pkg.Packet2Data();
                        // ToArray(typeof(byte)) needs every element to be a byte, which
                        // Packet2Data's array provides.
                        byte[] tempByteArray = (byte[])tempData.ToArray(typeof(byte));

                        str = Console.ReadLine();
                        // Any non-empty text other than "end" is sent as raw bytes. An empty line
                        // sends the built frame.
                        if (str != "" && str != "end")
                        {//send the garble typed
                            byte[] bData = new byte[str.Length];
                            for (int i = 0; i < str.ToCharArray().Length; ++i)
                            {
                                // The cast keeps the low 8 bits of each UTF-16 character, so 'A'
                                // becomes 65.
                                bData[i] = (byte)str.ToCharArray()[i];
                            }
                            port.Write(bData);
                        }
                        else
                        {//send a package
                            port.Write(tempByteArray);
                            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Wrote package "+pkg.ToString()+".");
                        }
                    }

                    // The port is closed only after the loop sees "end".
                    port.ClosePort();

                    break;
                }
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Test IO finishing.");
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "*********************");
            // This comes last, because every message before it goes through the MessageHandler.
            MessageHandler.Instance.Close();


        }//Main
    }
}
