/*
 * Converts between XML strings and objects with XmlSerializer. Deserialize first parses the string
 * through a reader with DTDs prohibited and no resolver, loads it into an XDocument, writes that
 * to memory, then deserializes the bytes. Serialize writes the object to memory and reads the
 * bytes back as text.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Framework.Sellarel.Utility.Core.Serialize
{
    public class XmlSerialize
    {
        public static T Deserialize<T>(string xml)//字符串转类
        {
            T obj = default(T);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // A document containing a DTD throws an XmlException here instead of being processed,
            // and external resources are not fetched.
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            XDocument document;
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), readerSettings))
            {
                document = XDocument.Load(reader, LoadOptions.SetBaseUri | LoadOptions.SetLineInfo);
            }
            using (MemoryStream ms = new MemoryStream())
            {
                document.Save(ms);
                // Save leaves the position at the end, so it is rewound; without this, Deserialize
                // would find no content.
                ms.Seek(0, SeekOrigin.Begin);
                obj = (T)serializer.Deserialize(ms);
            }
            return obj;
        }

        public static string Serialize<T>(T t)//类转字符串
        {
            string xmlString = string.Empty;
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.Serialize(ms, t);
                // Rewound so StreamReader reads the XML written above rather than starting at the
                // end.
                ms.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(ms))
                {
                    xmlString = sr.ReadToEnd();
                }
            }
            return xmlString;
        }
    }
}
