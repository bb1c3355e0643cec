/*
 * Acts as a PowerShell type converter for admin audit log records, always reading the raw bytes
 * stored in the source object's PropertiesData property. Every conversion, in either direction,
 * goes through DeserializeObj. When the source's string form ends in "Environment", the converter
 * builds an AdminAuditLogEvent. It fills that event from the PSObject's named properties
 * (GetProperties) and from parameter and property lists that DataExtractor pulls out of the bytes
 * (GetCollections), then returns it as XML without a declaration. Any other source has its bytes
 * binary-deserialized back into an object. GetSerializationData does the reverse, turning a
 * PSObject's base object into such a byte array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;
using Ellavan.ADA.ExchangeServer.AdminAuditLog;

namespace Ellavan.ADA.ExchangeServer.PowershellDataConverter.AdminAuditLog
{
    public class AdminAuditDataConverter : PSTypeConverter
    {
        /// <summary>
        /// Claims every source and destination type. Unsuitable input is rejected only later, when
        /// DeserializeObj throws NotSupportedException.
        /// </summary>
        public override bool CanConvertFrom(object sourceValue, Type destinationType)
        {
            return true;
        }

        /// <summary>
        /// The destination type, format provider and case flag are passed through, but
        /// DeserializeObj does not use them to choose the result.
        /// </summary>
        public override object ConvertFrom(object sourceValue, Type destinationType, IFormatProvider formatProvider,
            bool ignoreCase)
        {
            return DeserializeObj(sourceValue, destinationType, formatProvider, ignoreCase);
        }

        public override bool CanConvertTo(object sourceValue, Type destinationType)
        {
            return true;
        }

        /// <summary>
        /// Both directions use the same path: ConvertTo deserializes exactly as ConvertFrom does.
        /// </summary>
        public override object ConvertTo(object sourceValue, Type destinationType, IFormatProvider formatProvider,
            bool ignoreCase)
        {
            return DeserializeObj(sourceValue, destinationType, formatProvider, ignoreCase);
        }

        /// <summary>
        /// Serializes the wrapped BaseObject, not the PSObject wrapper, with BinaryFormatter. It
        /// returns the bytes as object, so they match the shape that DeserializeObj expects in
        /// PropertiesData. The catch only rethrows, so serialization errors reach the caller
        /// unchanged.
        /// </summary>
        public static object GetSerializationData(PSObject psObject)
        {
            try
            {
                byte[] rawData;

                using (MemoryStream stream = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(stream, psObject.BaseObject);
                    rawData = stream.ToArray();
                }

                return rawData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Precondition: sourceValue must be a PSObject whose PropertiesData property holds a
        /// byte[]. A non-PSObject, a missing property or any other value type all throw
        /// NotSupportedException before any decoding.
        /// </summary>
        protected object DeserializeObj(object sourceValue, Type destinationType, IFormatProvider formatProvider,
            bool ignoreCase)
        {
           
            byte[] PropertiesData;
            PSObject psOut = sourceValue as PSObject;

            PSObject psObject = psOut;
            if (psObject != null && psObject.Properties["PropertiesData"] != null)
            {
                var t = psObject.Properties["PropertiesData"].Value;
                if (t is byte[] == false)
                {
                    throw new NotSupportedException();
                }

                byte[] _t = t as byte[];

                PropertiesData = _t;
            }
            else
            {
                throw new NotSupportedException();
            }

            using (MemoryStream ms = new MemoryStream(PropertiesData))
            {
              
                // The suffix test runs on sourceValue.ToString(), so the choice between producing
                // XML and binary deserialization depends on the object's display string, not on
                // destinationType.
                if (sourceValue.ToString().EndsWith("Environment"))
                {

                    // The same byte array is scanned twice, once per section name. Each result is
                    // a list of string dictionaries, which GetCollections reads by key.
                    List<Dictionary<string, string>> inputParameters = DataExtractor.ExtractData("InputParameters",
                        PropertiesData);
                    List<Dictionary<string, string>> modifiedProperties =
                        DataExtractor.ExtractData("ModifiedProperties", PropertiesData);
                    AdminAuditLogEvent auditEvent = new AdminAuditLogEvent();
                    // Scalar fields come from the PSObject's own properties first, then the
                    // list-valued fields come from the extracted byte data.
                    GetProperties(sourceValue, auditEvent);
                    GetCollections(auditEvent, inputParameters, modifiedProperties);
                    
                    var textWriter = new StringWriter();
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(AdminAuditLogEvent));

                    xmlSerializer.Serialize(textWriter, auditEvent);

                    string bufData = textWriter.ToString();
                    // StringWriter makes XmlSerializer emit a declaration such as <?xml
                    // version="1.0" encoding="utf-16"?>. Everything through the first "?>" is cut,
                    // so the string returned starts at the <AdminAuditLogEvent element.
                    if (bufData.StartsWith("<?Xml", StringComparison.OrdinalIgnoreCase))
                    {

                        int nIndExt = bufData.IndexOf("?>");
                        if (nIndExt >= 0)
                        {
                            bufData = bufData.Substring(nIndExt + 2);
                        }
                    }

                    return bufData;


                }

                // Only non-"Environment" sources reach here. The stream is still at position 0
                // because the branch above never reads from ms.
                var bf = new BinaryFormatter();
                return bf.Deserialize(ms);
            }
        }
            
        

        /// <summary>
        /// Null lists are skipped. Entries missing a required key are dropped without error rather
        /// than added with blank fields.
        /// </summary>
        private static void GetCollections(AdminAuditLogEvent auditEvent, List<Dictionary<string, string>> inputParameters, List<Dictionary<string, string>> modifiedProperties)
        {
            if (inputParameters != null)
            {
                foreach (Dictionary<string, string> inputParameter in inputParameters)
                {
                    string paramName;

                    // A parameter is added only when both "Name" and "Value" exist. For example, a
                    // dictionary holding just Name=Identity produces nothing.
                    if (inputParameter.TryGetValue("Name", out paramName))
                    {
                        string paramValue;

                        if (inputParameter.TryGetValue("Value", out paramValue))
                        {
                            CmdletParameter parameter = new CmdletParameter()
                            {
                                Name = paramName,
                                Value = paramValue
                            };
                            auditEvent.CmdletParameters.Add(parameter);
                        }
                    }
                }
            }

            if (modifiedProperties != null)
            {
                foreach (Dictionary<string, string> modifiedProperty in modifiedProperties)
                {
                    string name;

                    string prvValue;

                    string curValue;

                    // All three keys must be present. The source's "OriginalValue" and
                    // "ModifiedValue" become PreviousValue and CurrentValue.
                    if (modifiedProperty.TryGetValue("Name", out name))
                    {
                        if (modifiedProperty.TryGetValue("OriginalValue", out prvValue))
                        {
                            if (modifiedProperty.TryGetValue("ModifiedValue", out curValue))
                            {
                                ModifiedProperty property = new ModifiedProperty()
                                {
                                    Name = name,
                                    PreviousValue = prvValue,
                                    CurrentValue = curValue
                                };
                               auditEvent.ModifiedProperties.Add(property);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Gets the "Properties" member through reflection on the runtime type; for a PSObject this
        /// is its PSPropertyInfo collection. If the lookup or the cast fails, the event is left
        /// unchanged.
        /// </summary>
        private static void GetProperties(object psObject, AdminAuditLogEvent auditEvent)
        {
            string key = null;
            PSPropertyInfo pspropertyInfo = null;

            PropertyInfo property = psObject.GetType().GetProperty("Properties");
           
        PSMemberInfoCollection<PSPropertyInfo> collection = null;
            
            if (property != (PropertyInfo) null)
            {
               PSMemberInfoCollection<PSPropertyInfo> value = property.GetValue(psObject, (object[]) null) as PSMemberInfoCollection<PSPropertyInfo>;

              
                  collection = value;
                if (collection != null)
                {
                    foreach (PSPropertyInfo _info in collection)
                    {
                        pspropertyInfo = _info;
                        key = pspropertyInfo.Name;
                        // Properties with a null value are skipped, so their event fields keep
                        // whatever default AdminAuditLogEvent gives them.
                        if (pspropertyInfo.Value == null)
                        {
                            continue;
                        }

                        string stringValue = pspropertyInfo.Value.ToString();
                       
                        // Unmatched property names fall out of the switch and are ignored. Note
                        // the crossed names: "ModifiedObjectResolvedName" fills ObjectModified,
                        // while "ObjectModified" fills Identity.
                        switch (key)
                        {
                            case "ModifiedObjectResolvedName":
                                auditEvent.ObjectModified = stringValue;
                                continue;
                            case "Cmdlet":
                                auditEvent.Cmdlet = stringValue;
                                continue;
                            case "RunDate":
                                // The plain string form is kept as a fallback. A DateTime value
                                // then replaces it with a UTC string in a 12-hour format with an
                                // AM/PM designator. For example, a local time of 14:05:09 with a
                                // UTC offset of +2 becomes "12:05:09 PM" after the date part.
                                auditEvent.RunDateUTC = stringValue;
                                if (pspropertyInfo.Value is DateTime)
                                {
                                    DateTime runDateVal = (DateTime) pspropertyInfo.Value;
                                    auditEvent.RunDateUTC = runDateVal.ToUniversalTime().ToString("MM/dd/yyyy hh:mm:ss tt");
                                }
                                continue;
                            case "OriginatingServer":
                                auditEvent.OriginatingServer = stringValue;
                                continue;
                            case "Error":
                                auditEvent.Error = stringValue;
                                continue;
                            case "Succeeded":
                                auditEvent.Succeeded = stringValue;
                                continue;
                            case "ObjectModified":
                                auditEvent.Identity = stringValue;
                                continue;
                            case "Caller":
                                auditEvent.Caller = stringValue;
                                continue;
                            case "ExternalAccess":
                                // Convert.ToBoolean(string) accepts only "True" or "False",
                                // ignoring case and surrounding whitespace. Any other text throws
                                // FormatException and aborts the whole conversion.
                                auditEvent.ExternalAccess = Convert.ToBoolean(stringValue);
                                continue;
                        }
                    }
                }
            }
        }
    }
}
