using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ImageProcessing
{
    /// <summary>
    /// This class stores a list for a series of images where each
    /// image has a number of features. The features are represented by arrays of BlobData.
    /// 
    /// 
    /// </summary>
    public class FrameBlobList
    {

        //Now using this to store many frames blob data in as a single file
        public List<BlobStatsList > frameBlobList = new List<BlobStatsList>();

        /// <summary>
        /// Needed by XmlSerializer, which requires a public parameterless constructor.
        /// </summary>
        public FrameBlobList() { }

        /// <summary>
        /// Constructor loads a list from an XML file
        /// </summary>
        /// <param name="XmlFileName"></param>
        public FrameBlobList(String XmlFileName)
        {
            // An exception from a missing file or bad XML is raised from the constructor.
            loadList(XmlFileName);
        }




        /// <summary>
        /// Right Mid Left - assuming from 1st half pitchside = "left", from 2nd half pitchside = "right, defensive half = "mid"
        /// extended for all blobs of extracted
        /// </summary>
        /// <param name="pitchSide"></param>
        public void SetPitchSide(String pitchSide)
        {
            for (int m = 0; m < frameBlobList.Count; m++)
            {
                BlobStatsList be = frameBlobList[m];
                for (int bl = 0; bl < be.blobStatsList.Count; bl++)
                {
                    BlobStats b = be.blobStatsList[bl];
                        // Every blob in every frame gets the same label, overwriting any earlier
                        // value.
                        b.PitchSide = pitchSide;
                }
            }
        }


        /// <summary>
        /// Add a set of BlobStats for a frame
        /// </summary>
        /// <param name="blobStats"></param>
        /// <param name="anImageInfo"></param>
        public void AddRange(BlobStats[] blobStats, Interfaces.IjpgImage anImageInfo)
        {
            //create a BlobStatsList item from current list of stats
            BlobStatsList bsItem = new BlobStatsList(blobStats, (LordaTec.jpgImage)anImageInfo);
            frameBlobList.Add(bsItem);
        }


        /// <summary>
        /// Load ImageInformation and set of Blobstats from an XML file
        /// </summary>
        /// <param name="XmlFileName"></param>
        public void loadList(String XmlFileName)
        {
            frameBlobList = new List<BlobStatsList>();
            XmlSerializer deserializer = new XmlSerializer(typeof(FrameBlobList));
            FileStream fs = new FileStream(XmlFileName, FileMode.Open);
            // If Deserialize throws, the stream is not closed and the list stays empty from the
            // reset above.
            FrameBlobList op = (FrameBlobList)deserializer.Deserialize(fs);
            fs.Close();
            this.frameBlobList = op.frameBlobList;
        }

        /// <summary>
        /// save ImageInformation and set of BlobStats to XML file
        /// </summary>
        /// <param name="XmlFileName"></param>
        public void saveList(String XmlFileName)
        {
            //Update blob numbers
            numberBlobs();

            // Serialise the ImageInformation and blob stats
            XmlSerializer serializer = new XmlSerializer(typeof(FrameBlobList));
            StreamWriter fs = new StreamWriter(XmlFileName);
            serializer.Serialize(fs, this);
            fs.Close();
        }

        //Blob format above has changed and need this Numbering method
        private void numberBlobs()
        {
            ulong blobI = 0;

            for (int m = 0; m < frameBlobList.Count; m++)
            {
                BlobStatsList be = frameBlobList[m];
                for (int i = 0; i < be.blobStatsList.Count; i++)
                {
                    BlobStats b = be.blobStatsList[i];
                    // Numbering continues from frame to frame, so two frames holding 3 and 2 blobs
                    // get 0..4.
                    b.BlobNumber = blobI++;
                }
            }
        }

        /// <summary>
        /// save ImageInformation and set of BlobStats of last frame to XML file
        /// </summary>
        /// <param name="fileName"></param>
        public void saveAppendLastFrame(String fileName)
        {
            //Update blob numbers
            numberBlobs();

            // Serialise the ImageInformation and blob stats
            XmlSerializer serializer = new XmlSerializer(typeof(BlobStatsList));
            //Append the last frame
            StreamWriter fs = new StreamWriter(fileName, true);
            // Throws if the list is empty, because the index becomes -1.
            serializer.Serialize(fs, frameBlobList[frameBlobList.Count-1]);
            fs.Close();
        }
    }
}
