/*
 * Saves one T or a sequence of T to an XML file and loads one T back, using one XmlSerializer for
 * T and another for List<T>. The Safe variants run the plain ones and log any exception with
 * Trace.TraceError instead of rethrowing, so callers get no signal of failure.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace Ellavan.ADA.Common.Utils
{
    public class Serializer<T>
    {
        private XmlSerializer serializer1 = new XmlSerializer(typeof(T));
        private XmlSerializer serializer2 = new XmlSerializer(typeof(List<T>));

        public void SerializeToXml(T t, string filename)
        {
            // FileMode.Create overwrites an existing file; a failure during Serialize can leave it
            // truncated or partly written.
            using (Stream stream = new FileStream(filename, FileMode.Create))
                serializer1.Serialize(stream, t);
        }

        public T DeserializeFromXml(string filename)
        {
            T t = default(T);
            // Opened read-only with FileShare.Read, so other readers may hold the file at the same
            // time; a missing file throws.
            using (Stream stream = new FileStream(filename, FileMode.Open, 
                                                  FileAccess.Read, FileShare.Read))
                t = (T)serializer1.Deserialize(stream);
            return t;
        }

        public void SerializeToXmlSafe(T t, string filename)
        {
            try
            {
                SerializeToXml(t, filename);
            }
            catch (System.Exception ex)
            {
                Trace.TraceError("Serialize to xml: " + ex.ToString());
            }
        }

        public void SerializeToXml(IEnumerable<T> iEnumerableT, string filename)
        {
            // The sequence is copied into a List<T> because serializer2 is built for that type;
            // the list becomes the root element, so the file shape differs from a single T.
            List<T> list = new List<T>(iEnumerableT);

            using (Stream stream = new FileStream(filename, FileMode.Create))
                serializer2.Serialize(stream, list);
        }

        public void SerializeToXmlSafe(IEnumerable<T> iEnumerableT, string filename)
        {
            try
            {
                SerializeToXml(iEnumerableT, filename);
            }
            catch (System.Exception ex)
            {
                Trace.TraceError("Serialize to xml: " + ex.ToString());
            }
        }
    }
}
