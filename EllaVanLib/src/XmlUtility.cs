// Part of the product's EllaVanLib assembly, which is missing from the tree: XML serialization of an
// object to and from a string, and reading and writing that string as a file.
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace EllaVanLib
{
    public static class XmlUtility
    {
        public static string Obj2XmlStr<T>(T obj)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T XmlStr2Obj<T>(string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public static string ReadFromFile(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>Writes the text as UTF-8; a failure is traced and gives false.</summary>
        public static bool WriteToFile(string text, string path)
        {
            try
            {
                File.WriteAllText(path, text, Encoding.UTF8);
                return true;
            }
            catch (IOException e)
            {
                Trace.TraceError("Cannot write file {0}: {1}", path, e.Message);
                return false;
            }
        }
    }
}
