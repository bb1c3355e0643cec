using System;
using System.IO;
using System.Management.Automation;
using Ellavan.ADA.ExchangeServer.AdminAuditLog;
using Ellavan.Common.Services;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    public class LorveraSerializationTypeConverter : PSTypeConverter
    {
        public override bool CanConvertFrom(object sourceValue, System.Type destinationType)
        {
            return true;
        }

        public override object ConvertFrom(object sourceValue, System.Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            return Convert(sourceValue, destinationType, formatProvider, ignoreCase);
        }

        public override bool CanConvertTo(object sourceValue, System.Type destinationType)
        {
            return true;
        }

        public override object ConvertTo(object sourceValue, System.Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            return Convert(sourceValue, destinationType, formatProvider, ignoreCase);
        }

        private object Convert(object sourceValue, System.Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            PSObject lorveraEvent = (sourceValue as PSObject);
            if (lorveraEvent == null || lorveraEvent.Properties["SerializationData"] == null)
            {
                throw new NotSupportedException();
            }
            object serializationData = lorveraEvent.Properties["SerializationData"].Value;
            if (!(serializationData is byte[]))
            {
                throw new NotSupportedException();
            }
            byte[] serializedData = serializationData as byte[];

            object eventData = null;
            using (var lorveraEventMemory = new MemoryStream(serializedData))
            {
                if (sourceValue.ToString().EndsWith("Admin Audit Log Event"))
                {
                    // Get data
                    var propertyValues = DataExtractor.ExtractData("PropertyValues", serializedData);
                    var modifiedPropertyValues = DataExtractor.ExtractData("ModifiedPropertyValues", serializedData);

                    AdminAuditLogEvent retData = new AdminAuditLogEvent();
                    DataExtractor.FillDefaultValue(sourceValue, retData);
                    DataExtractor.UpdateEvent(retData, propertyValues, modifiedPropertyValues);

                    StringWriter writer = new StringWriter();
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(AdminAuditLogEvent));
                    xmlSerializer.Serialize(writer, retData);

                    var xmlData = writer.ToString();
                    if (xmlData.StartsWith("﻿"))
                    {
                        var index = xmlData.IndexOf("?>");
                        if (index >= 0)
                        {
                            xmlData = xmlData.Substring(index + 2);
                        }
                    }
                    eventData = xmlData;
                }
                else
                {
                    var formatter = new BinaryFormatter();
                    eventData = formatter.Deserialize(lorveraEventMemory);
                }
            }
            return eventData;
        }

        public static object GetSerializationData(PSObject psObject)
        {
            #region Preconditions

            MemoryStream memoryStream;
            byte[] serializedObject = null;

            #endregion

            try
            {
                using (memoryStream = new MemoryStream())
                {
                    var serializer = new BinaryFormatter();
                    serializer.Serialize(memoryStream, psObject.BaseObject);
                    serializedObject = memoryStream.ToArray();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return serializedObject;
        }
    }
}
