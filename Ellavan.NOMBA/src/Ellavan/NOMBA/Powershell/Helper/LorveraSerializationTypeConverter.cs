/*
 * Converts PowerShell objects that carry a serialized-data byte array back into usable values, in
 * either conversion direction, through one private Convert. Audit-log records are rebuilt as a
 * MailboxAuditLogEvent, combined with two dictionaries extracted from the same bytes, and returned
 * as XML text. Any other source is binary-deserialized from those bytes. GetSerializationData
 * produces such bytes by binary-serializing a PSObject's base object.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Ellavan.NOMBA;

namespace Ellavan.NOMBA.Powershell.Helper
{
    public class LorveraSerializationTypeConverter : PSTypeConverter
    {
        /// <summary>
        /// Accepts every source up front, so unsupported input shows up only as
        /// NotSupportedException from Convert.
        /// </summary>
        public override bool CanConvertFrom(object sourceValue, Type destinationType)
        {
            return true;
        }

        public override object ConvertFrom(object sourceValue, Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            object result = Convert(sourceValue, destinationType, formatProvider, ignoreCase);
            return result;
        }

        public override bool CanConvertTo(object sourceValue, Type destinationType)
        {
            return true;
        }
        public override object ConvertTo(object sourceValue, Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            object result = Convert(sourceValue, destinationType, formatProvider, ignoreCase);
            return result;
        }

        /// <summary>
        /// destinationType, formatProvider and ignoreCase are not consulted, so the result type
        /// depends only on the source.
        /// </summary>
        private object Convert(object sourceValue, Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            PSObject psObject = null;

            PSObject psObjectA = sourceValue as PSObject;

            if (psObjectA != null)
            {
                psObject = psObjectA;
            }

            // Rejects both non-PSObject sources and PSObjects without the property before the
            // property value is read.
            if (psObject == null || null == psObject.Properties[Strings.SERIALIZATIONDATA_PROPERTY])
            {
                throw new NotSupportedException();
            }

            object serializedData = psObject.Properties[Strings.SERIALIZATIONDATA_PROPERTY].Value;

            // A missing value also fails here, because null is not a byte array.
            if (!(serializedData is byte[]))
            {
                throw new NotSupportedException();
            }

            byte[] serializationDataB = serializedData as byte[];

            DataExtractor.ExtractData(Strings.DataExtractor_GroupConfiguration, serializationDataB);

            object outObject = null;

            using (MemoryStream stream = new MemoryStream(serializationDataB))
            {
                // The branch is chosen by the source's ToString text: a string ending in
                // "MailboxAuditLogRecord" takes the XML path, and the stream goes unused.
                if (sourceValue.ToString().EndsWith("MailboxAuditLogRecord"))
                {
                    var configurationDictionary = DataExtractor.ExtractData(Strings.DataExtractor_GroupConfiguration, serializationDataB);
                    var unitDictionary = DataExtractor.ExtractData(Strings.DataExtractor_UnitDictionary, serializationDataB);
                    MailboxAuditLogEvent eventA = MailboxAuditLogEventConverter.Convert(psObject);
                    DataExtractor.UpdateEvent(eventA, configurationDictionary, unitDictionary);
                    // The caller receives the event as an XML string, not as an event object.
                    using (StringWriter sw = new StringWriter())
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(MailboxAuditLogEvent));
                        xmlSerializer.Serialize(sw, eventA);
                        outObject = sw.ToString();
                    }
                }
                else
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    // Returns whatever type the bytes encode, without checking it against
                    // destinationType.
                    outObject = bf.Deserialize(stream);
                }
            }
            return outObject;
        }

        /// <summary>
        /// On success the returned object is always a byte array suitable for Convert's binary
        /// branch.
        /// </summary>
        public static object GetSerializationData(PSObject psObject)
        {
            byte[] binaryResult = null;

            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(stream, psObject.BaseObject);
                    binaryResult = stream.ToArray();
                }
            }
            catch (Exception)
            {
                // The bare rethrow keeps the original exception and its stack trace.
                throw;
            }

            return binaryResult;
        }
    }
}
