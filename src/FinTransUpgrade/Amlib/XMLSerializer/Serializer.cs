using System.IO;
using System.Xml.Serialization;

namespace Amlib.XMLSerializer
{
    /// <summary>
    /// This class serializes an object of type T to XML
    /// and back, as a string or as a file
    /// </summary>
    public static class Serializer<T>
    {
        /// <summary>
        /// Each call builds a new XmlSerializer for T.
        /// </summary>
        public static T FromXml(string xml)
        {
            // Throws InvalidOperationException when the XML does not match T.
            using (StringReader reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public static string ToXml(T obj)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static void Save(T obj, string path)
        {
            // Replaces any file already at path.
            using (StreamWriter writer = new StreamWriter(path))
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
        }

        public static T Load(string path)
        {
            using (StreamReader reader = new StreamReader(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
