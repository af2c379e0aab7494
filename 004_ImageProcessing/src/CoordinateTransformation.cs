/*
 * Maps points between image pixel coordinates and another coordinate system by chaining an
 * optional lens model and an optional projective transform, and skips a stage whose field is null.
 * forwardTransform applies the lens step and then the projective step, while inversTransform runs
 * the projective inverse first and the lens step last. controlPointsToTransformation replaces the
 * projective stage with one fitted to matched point pairs. The static SaveToFile and LoadFromFile
 * methods write and read the instance as XML through its public read/write properties.
 */
using System;

using ElbeRen;

using Interfaces;
using ElbeRen.Geometry;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace ImageProcessing
{
    /// <summary>
    /// contains the forward and backward transformation of the image to whatever coordinate system
    /// </summary>
    public class CoordinateTransformation : ICoordinateTransformation
    {
        /// <summary>
        /// Projective stage; when null, forwardTransform and inversTransform pass points through
        /// this stage unchanged.
        /// </summary>
        private ProjectiveTransform projTransform;

        public ElbeRen.Geometry.ProjectiveTransform ProjTransform
        {
            get { return projTransform; }
            set { projTransform = value; }
        }
        
        /// <summary>
        /// Lens stage; when null it is skipped in both directions. Both stages are public
        /// read/write properties, so XmlSerializer writes and reads them.
        /// </summary>
        private ImageProcessing.Displacement.LensModel lensTransform;

        public ImageProcessing.Displacement.LensModel LensTransform
        {
            get { return lensTransform; }
            set { lensTransform = value; }
        }
                

        /// <summary>
        /// Works on a copy of the input point: InvRadial first if a lens model is set, then the
        /// projective forward map. With both fields null the input point comes back unchanged.
        /// </summary>
        public PointF forwardTransform(PointF aPointF)
        {
            PointF retVal = new PointF(aPointF.X, aPointF.Y);
            if (lensTransform != null)
            {
                retVal = lensTransform.InvRadial(retVal);
            }
            if (projTransform != null)
            {
                retVal = projTransform.ForwardTransformation(retVal).ToPointF();
            }
            return retVal;
        }

        /// <summary>
        /// Runs the stages in the opposite order to forwardTransform: projective inverse first,
        /// then the lens Radial step.
        /// </summary>
        public PointF inversTransform(PointF aPointF)
        {
            PointF retVal = new PointF (aPointF.X,aPointF.Y);
            
            if (projTransform != null)
            {
                // The inverse result is a Vector2, so its components are cast to float one at a
                // time.
                Vector2 temp = projTransform.InverseTransformation(retVal);
                retVal.X = (float)temp.X;
                retVal.Y = (float)temp.Y;
            }

            if (lensTransform != null)
            {
                retVal = lensTransform.Radial(retVal);
            }
            
            return retVal;
        }

        public void controlPointsToTransformation(Point [] imagePoints, PointF[] pitchPoints)
        {
            ElbeRen.Geometry.ProjectiveTransform aTransform = new ElbeRen.Geometry.ProjectiveTransform();
            // The new transform is fully fitted before it is assigned, so if fitting throws, the
            // previous projTransform stays in place.
            aTransform.ControlPointsToTransformation(imagePoints, pitchPoints);
            this.projTransform = aTransform;
        }
        
        
        
#region Serialization 
        /// <summary>
        /// Saves a Projective Transformation to a file.
        /// </summary>
        /// <param name="aTransformation"> The Transformation to save. </param>
        /// <param name="fileName"> The File to save the Tranformation to.</param>
        public static void SaveToFile(CoordinateTransformation aTransformation, string fileName)
        {
            XmlSerializer ser = new XmlSerializer(typeof(CoordinateTransformation));
            // StreamWriter opened on a path overwrites an existing file rather than appending to
            // it.
            TextWriter writer = new StreamWriter(fileName);
            ser.Serialize(writer, aTransformation);
            writer.Close();
        }
        

        /// <summary>
        /// Loads a Transformation from a File.
        /// </summary>
        /// <param name="filename"> The File to configure the transform </param>
        /// <returns> A Projective Transform with its configuration read from the File.</returns>
        public static CoordinateTransformation LoadFromFile(string filename)
        {
            
            XmlSerializer serializer = new XmlSerializer(typeof(CoordinateTransformation));
            // Unknown elements and attributes are printed to the console and skipped, so files
            // with extra content still load.
            serializer.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);
            serializer.UnknownAttribute += new XmlAttributeEventHandler(serializer_UnknownAttribute);
            // FileMode.Open throws if the file does not exist; the using block closes the stream
            // even when deserialization throws.
            using (FileStream aStream = new FileStream(filename, FileMode.Open))
            {
                CoordinateTransformation retVal = (CoordinateTransformation)serializer.Deserialize(aStream);
                return (retVal);
            }
        }

        static void serializer_UnknownNode(object sender, XmlNodeEventArgs e)
        {
            System.Console.WriteLine("Unknown Node:" + e.Name + "\t" + e.Text);
        }

        static void serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
            System.Xml.XmlAttribute attr = e.Attr;
            System.Console.WriteLine("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
        }
#endregion
    }
}
