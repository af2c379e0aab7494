/*
 * Wraps XmlSerializer to save objects to .xml files, load them back, and convert them to and from
 * XML strings and XmlDocument. GetFileName forces an .xml extension, and when no name is given the
 * simple class name is used, so a Settings object goes to Settings.xml in the working directory.
 * File loads report errors through MessageHandler and return null. File saves report the error,
 * flush the logger and rethrow, and the string and document methods rethrow after closing their
 * streams.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace ElbeRen.IO
{
    public class NorrotraSerializer
    {

        public static void SaveToXml(Object theObject)
        {
           SaveToXml(GetFileName(GetClassName(theObject)) ,theObject) ;
        }

        public static void SaveToFile(String aFileName, Object theObject)
        {
            StreamWriter myWriter = null;
            try
            {

                XmlSerializer ser = new XmlSerializer(theObject.GetType());
                myWriter = new StreamWriter(aFileName);
                ser.Serialize(myWriter, theObject);
                myWriter.Close();
            }
            catch (Exception e)
            {
                // The error is logged and the logger flushed before the rethrow, so the failure is
                // written out even if the caller does not catch it.
                MessageHandler.Instance.ExceptionOccured("NorrotraSerializer.SaveToFile: " + aFileName, e);
                MessageHandler.Instance.FlushLogger();
                throw e;
            }
            finally
            {
                if (myWriter != null) { myWriter.Close(); }
            }
        }

        public static void SaveToXml(String XmlFileName, Object theObject)
        {
            XmlFileName = GetFileName(XmlFileName);
            SaveToFile(XmlFileName, theObject);
        }

        /// <summary>
        /// When the file is missing, theObject is written as the file's first content and then
        /// loaded back. The result is therefore always a newly deserialized object, never theObject
        /// itself.
        /// </summary>
        public static Object LoadFromXmlIfExists(String XmlFileName, Object theObject)
        {
            XmlFileName = GetFileName(XmlFileName);

            if (!File.Exists(XmlFileName))
            {
                SaveToXml(XmlFileName, theObject);
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Warning, XmlFileName + " did not exist, created one!");
            }

            return LoadFromXml(XmlFileName, theObject.GetType());
        }


        public static Object LoadFromXmlIfExists(Object theObject)
        {
            // The bare class name gets its .xml extension in the overload called here.
            return LoadFromXmlIfExists(GetClassName(theObject), theObject);
        }


        public static Object LoadFromXml(Type aType)
        {
            return LoadFromXml(GetFileName(GetClassName(aType)), aType);
        }


        public static Object LoadFromXml(String XmlFileName, Type aType)
        {
            XmlFileName = GetFileName(XmlFileName);
            return LoadFromFile(XmlFileName, aType);
        }

        public static Object LoadFromFile(String XmlFileName, Type aType)
        {
            FileStream fs = null;
            object newObject;
            try
            {

                XmlSerializer ser = new XmlSerializer(aType);

                // A missing or unreadable file throws here and ends in the catch, which returns
                // null.
                fs = new FileStream(XmlFileName, FileMode.Open, FileAccess.Read);
                newObject = ser.Deserialize(fs);
            }
            catch (Exception ex)
            {
                MessageHandler.Instance.ExceptionOccured("NorrotraSerializer.LoadFromFile: " + XmlFileName, ex);
                return null;
            }
            finally
            {
                if (fs != null) { fs.Close(); }
            }
            return newObject;
        }

        /// <summary>
        /// A StringWriter reports UTF-16 as its encoding, so the XML declaration in the result
        /// names utf-16.
        /// </summary>
        public static String SerializeObjectToXml(object theObject)
        {
            String strResult = "";
            XmlSerializer ser = new XmlSerializer(theObject.GetType());

            using (StringWriter writer = new StringWriter())
            {
                ser.Serialize(writer, theObject);
                writer.Close();
                strResult = writer.ToString();
            }

            return strResult;
        }

        /// <summary>
        /// Errors are held until the stream has been closed in finally and are then rethrown, so
        /// callers see the exception instead of null.
        /// </summary>
        public static object DeserializeObjectFromXmlString(string xmlString, Type aType)
        {
            MemoryStream str = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlString));
            XmlSerializer ser = new XmlSerializer(aType);
            Exception ex = null;
            try
            {
                return ser.Deserialize(str);
            }
            catch (Exception exept)
            {
                ex = exept;
            }
            finally
            {
                str.Close();
                if (ex != null) { throw ex; }
            }
            return null;
        }

        private static String GetClassName(Type aType)
        { return aType.Name; }

        private static String GetClassName(Object anObject)
        {
            return GetClassName(anObject.GetType());
        }


        private static String GetFileName(String xmlFileName)
        {

            // Replaces any existing extension: "config.txt" becomes "config.xml", and "Settings"
            // becomes "Settings.xml".
            return Path.ChangeExtension(xmlFileName, ".xml");

        }


        public static Object Deserialize(XmlDocument xml, Type type)
        {
            string xmlString = xml.OuterXml;
            return DeserializeInnerXMLstring(xmlString, type);
        }

        /// <summary>
        /// The text is first parsed into an XmlDocument, so malformed XML fails before
        /// XmlSerializer runs. The re-serialized markup is then read back from UTF-8 bytes. With
        /// XmlResolver null, neither the document nor the reader resolves external resources.
        /// </summary>
        public static Object DeserializeInnerXMLstring(string xmlInnerString, Type type)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xmlInnerString);
            string xmlString = doc.InnerXml;

            XmlSerializer ser = new XmlSerializer(type);
            byte[] buff = System.Text.Encoding.UTF8.GetBytes(xmlString);
            MemoryStream str = new MemoryStream(buff);
            XmlReader reader = new XmlTextReader(str) { XmlResolver = null };
            Exception ex = null;
            try
            {
                object o = ser.Deserialize(reader);
                return o;

            }
            catch (Exception exept)
            {
                ex = exept;
            }
            finally
            {
                reader.Close();
                if (ex != null) { throw ex; }
            }
            return null;
        }

        /// <summary>
        /// Serializes an XML document to a string w/o the document header
        /// </summary>
        /// <param name="o">Object to be serialized</param>
        /// <returns>serialized object string</returns>
        public static string SerializeToInnerXMLString(object o)
        {
            XmlDocument doc = Serialize(o);
            if (doc == null)
                return null;

            // The declaration comes first and the root element last, so LastChild.OuterXml is the
            // root element's markup alone.
            return doc.LastChild.OuterXml;
        }

        public static XmlDocument Serialize(object o)
        {

            XmlSerializer serializer = new XmlSerializer(o.GetType());
            MemoryStream ms = new MemoryStream();

            // The parameterless UTF8Encoding writes no byte-order mark, so the decoded string
            // starts directly with the XML declaration that LoadXml parses.
            XmlTextWriter writer = new XmlTextWriter(ms, new UTF8Encoding());


            Exception ex = null;

            try
            {
                serializer.Serialize(writer, o);

                //write the buffer contents to the XMLdoc
                string xml = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                return doc;
            }
            catch (Exception ex2)
            {
                ex = ex2;
            }
            finally
            {
                writer.Close();
                ms.Close();
                if (ex != null) { throw ex; }
            }
            return null;
        }



    }
}
