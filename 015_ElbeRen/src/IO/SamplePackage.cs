using System;
using System.Collections;
using System.Text;
using System.Xml.Serialization;
using System.IO.Ports;

namespace ElbeRen.IO
{
    /// <summary>
    /// A 59-byte ASCII frame: STX B00 header at 0-3, length 4-5, stall number 6-8, tag 9-23, ID
    /// 24-29, feed type 30-34, bail 52-53, feed bail 54-55, checksum 56, CR LF at 57-58.
    /// </summary>
    public class SamplePackage : BasePacket
    {
        const string packageStartHex = "02423030";  //B00, 423030
        /// <summary>
        /// Not used by the parser; only frames with the B00 header are found.
        /// </summary>
        const string packageFeedStartHex = "02463130"; //F10
        const string packageEndHex = "0d0a";    //<CR><LF>
        const int bigPackageLength = 59;
        /// <summary>
        /// Not used by the parser; only 59-byte frames are accepted.
        /// </summary>
        const int smallPackageLength = 12;

        //package information
        int dataLength;

        int bailNumber = -1;

        int cowTagLength = 15;
        string cowTag;

        int cowIDLength = 6;
        string cowID;

        int feedTypeLength = 5;
        string feedType;

        int bail;
        int feedBail;

        byte checkSum;
        bool badCheckSum;

        //internal data
        int packageStartIndex = -1;
        int packageEndIndex = -1;

        static Encoding ascii = Encoding.ASCII;


        public SamplePackage()
		{

        }

#region getter/setter

        public int BailNumber
        {
            set { bailNumber = value; }
            get { return bailNumber; }
        }

        public int Bail
        {
            set { bail = value; }
            get { return bail; }
        }

        public int FeedBail
        {
            set { feedBail = value; }
            get { return feedBail; }
        }

        public byte CheckSum
        {
            set { checkSum = value; }
            get { return checkSum; }
        }


        public string CowTag
        {
            set
            {
                cowTag = value;
                // Zero-padded to 15 characters; a longer value is kept as is and would overflow
                // its field in Packet2Data, writing into the next one.
                cowTag = cowTag.PadLeft(cowTagLength, '0');
            }
            get { return cowTag; }
        }

        public string CowID
        {
            set
            {
                cowID = value;
                // Space-padded to 6 characters, so "1234" becomes "  1234".
                cowID = cowID.PadLeft(cowIDLength, ' ');
            }
            get { return cowID; }
        }

        public string FeedType
        {
            set
            {
                feedType = value;
                feedType = feedType.PadLeft(feedTypeLength, '0');
            }
            get { return feedType; }
        }

        public bool BadCheckSum
        {
            get { return badCheckSum; }
        }
#endregion getter/setter



        //find a package in the received data
        public override bool FullPackageReceived(ArrayList data)
        {
            // Adds to the data left from earlier calls, so the caller must pass each piece of
            // input only once for each instance.
            addData(data);
            ArrayList pkgStartData = findPackage(rawData);
            if (pkgStartData == null) {
                return false;
            }

            //try to create the package from the received data
            if (Data2Packet(pkgStartData)) {
                //check the checksum
                if (checkSum == computeCheckSum(pkgStartData)) {
                    return true;
                } else {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Error, "Package check sum error (is " + checkSum.ToString("x") + " should be " + computeCheckSum(pkgStartData).ToString("x") + ") [" + ToString() + "]");
                    badCheckSum = true;
                    // True here means a whole frame was used up; the caller must check BadCheckSum
                    // before using the fields.
                    return true;
                }
            }

            return false;
        }

        //find a package
        private ArrayList findPackage(ArrayList data)
        {
            ArrayList pkgStartData = null;
            // Searches hex text, so each byte is two characters; the match index is divided by 2
            // to get a byte offset.
            string hex = BitConverter.ToString((byte[])data.ToArray(typeof(byte)), 0, data.Count);
            hex = hex.ToLower();
            hex = hex.Replace("-", null);
            string tempStr = "";
            bool found = false;
            bool moreDataInList = true;
            int startIndex = -1;
            while (!found && moreDataInList != false) {
                // A match at an odd character index would straddle bytes; it gives a byte offset
                // that does not match the real header.
                startIndex = hex.IndexOf(packageStartHex, startIndex + 1);
                if (startIndex >= 0) {
                    //package found, check package size and package end
                    if (hex.Length >= startIndex + bigPackageLength*2) {
                        // Checks the last 2 bytes of the frame: the hex text from (start + 118 -
                        // 4), 4 characters long, must be 0d0a.
                        tempStr = hex.Substring(startIndex + bigPackageLength*2 - packageEndHex.Length, packageEndHex.Length);
                        if (tempStr == packageEndHex) {
                            found = true;
                            //set data for reading leftovers
                            packageStartIndex = startIndex/2;
                            packageEndIndex = packageStartIndex + bigPackageLength;
                            //data found, save data from package start on
                            pkgStartData = new ArrayList( data.GetRange(packageStartIndex, bigPackageLength) );
                        }
                    }
                } else {//no package found
                    moreDataInList = false;
                }
            }
            return pkgStartData;
        }


        //convert binary package into data
        private bool Data2Packet(ArrayList data)
        {
            if (data.Count==bigPackageLength) {
                // Two ASCII digits to a number: "3","2" becomes (51-48)*10 + (50-48) = 32.
                dataLength = (((byte)data[4]) - 48) * 10 + (byte)data[5] - 48;
                // Reads bytes 7-8 as base-16 digits, where Packet2Data writes the stall number
                // behind a fixed '1'.
                bailNumber = ((byte)data[7] - 48) * 16 + (byte)data[8] - 48;
                cowTag = byteArray2String( (byte[])data.GetRange(9,cowTagLength).ToArray(typeof(byte)));
                cowID = byteArray2String((byte[])data.GetRange(24,cowIDLength).ToArray(typeof(byte)));
                feedType = byteArray2String((byte[])data.GetRange(30,feedTypeLength).ToArray(typeof(byte)));
                bail = ((byte)data[52] - 48) * 10 + (byte)data[53] - 48;
                feedBail = ((byte)data[54] - 48) * 10 + (byte)data[55] - 48;
                checkSum = (byte)data[56];
            }
            return true;
        }



        //Create byte data for a package
        public ArrayList Packet2Data()
        {
            // Bytes not set below (35-51) stay zero and are added into the checksum as zero.
            ArrayList data = new ArrayList(new byte[bigPackageLength]);

            data[0] = (byte)2;  //Header //02
            data[1] = (byte)66; //B
            data[2] = (byte)48; //0
            data[3] = (byte)48; //0

            data[4] = (byte)51; //3
            data[5] = (byte)50; //2

            data[6] = (byte)49; //Bail No.
            // The number is written as two digits in base 16 using '0' plus the value, so 10-15
            // become ':' to '?'; e.g. 234 gives 14 and 10, that is '>' and ':'.
            data[7] = (byte)(bailNumber / 16 + 48);
            data[8] = (byte)(bailNumber % 16 + 48);

            data.SetRange(9, String2byteArray(cowTag));
            data.SetRange(24, String2byteArray(cowID));
            data.SetRange(30, String2byteArray(feedType));

            data[52] = (byte)(bail / 10 + 48);
            data[53] = (byte)(bail % 10 + 48);
            data[54] = (byte)(feedBail / 10 + 48);
            data[55] = (byte)(feedBail % 10 + 48);

            data[56] = (byte)0;   //zero for check sum computation
            data[57] = (byte)13;  //<CR>
            data[58] = (byte)10;  //<LF> ->package size 59 Bytes

            // Worked out last, once every field and the zero placeholder are in place.
            data[56] = computeCheckSum(data);
            return data;
        }


        //computes a checksum for some data (without start and leave out the end part of the packet
        //no checking done if this is a correct package
        private byte computeCheckSum(ArrayList data)
        {
            /* quote from the message spec:
            *
            Calculate the check sum one Byte, used to detect errors, by adding all ASCII Values between 
             the STX and the ETX (e.g. 45H + 36H= 7BH following sample). If the calculation result is less
             than 21H, the value is incremented by the amount of 21H. If the result is higher than FAH,
             the value is decreased by 5H to avoid interference with the control characters.
            */

            byte checkSum = 0;

            // Adds bytes 1 to 55, which skips STX and the checksum and CR LF; byte overflow wraps
            // modulo 256.
            for (int i = 1; i <= 55; ++i) {
                checkSum += (byte)data[i];
            }

            // e.g. a sum of 0x10 becomes 0x31, and 0xFC becomes 0xF7, so the result never lands on
            // a control character.
            if ( checkSum<33 ) {
                checkSum+=33;
            } else if ( checkSum>250) {
                checkSum-=5;
            }
            return checkSum;
        }




        //put the leftovers in the main data buffer again
        public override ArrayList getLeftOverData()
        {
            // packageEndIndex is the first byte after the frame; it and all bytes after it are
            // kept, so a frame that follows straight on is found next.
            if ( packageEndIndex>0 && rawData.Count > packageEndIndex ) {
                leftOvers = rawData.GetRange(packageEndIndex, rawData.Count - packageEndIndex);
            } else {
                leftOvers.Clear();
            }
            //dont reset the index, have to check if complete another package is in there
            return leftOvers;
        }


        /**************************************************
        *   conversion between ascii and byte stuff
        *************************************************/
        private static string byteArray2String(byte[] bArray) {
            return (ascii.GetString(bArray));
        }

        private static byte[] String2byteArray(string asciiString) {
            return (ascii.GetBytes(asciiString ?? ""));
        }

        static public bool equalInfo(SamplePackage packA, SamplePackage packB) {
            // Leaves out FeedBail and CheckSum on purpose; packets that differ only in those count
            // as equal.
            if (packA.CowID != packB.CowID || packA.CowTag != packB.CowTag ||
                packA.Bail != packB.Bail || packA.FeedType != packB.FeedType || 
                packA.BailNumber != packB.BailNumber)
            {
                return false;
            }
            return true;
        }

        public override string ToString() {
            string text = "bail: " + bail.ToString() + " cowTag: " + cowTag;
            text += " cowID: " + cowID;
            return text;
        }

    }
}
