/*
 * Reads and writes one object of any XmlSerializer-supported type as an XML file, creating a new
 * serializer on each call.
 */
using System.IO;
using System.Xml.Serialization;

public static class XmlFile
{
    public static T ReadFromFile<T>(string xmlFileName)
    {
        T deserializedobject = default(T);
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        // Opens the file read-only, so a missing file throws.
        using (StreamReader sr = new StreamReader(File.Open(xmlFileName, FileMode.Open, FileAccess.Read)))
        {
            deserializedobject = (T)serializer.Deserialize(sr);
        }
        return deserializedobject;
    }

    public static void WriteToFile<T>(string xmlFileName, T obj)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        // FileMode.Create replaces any existing file, and FileShare.Read lets other readers open
        // it while it is being written.
        using (StreamWriter sw = new StreamWriter(File.Open(xmlFileName, FileMode.Create, FileAccess.Write, FileShare.Read)))
        {
            serializer.Serialize(sw, obj);
        }
    }
}
