/*
 * Converts a PowerShell object that carries a byte array in its "SerializationData" property into
 * either an XML string or a binary-deserialized object. ConvertFrom and ConvertTo both hand off to
 * DeserializeObj, and every CanConvert check returns true. When the source's string form ends with
 * "MailboxAuditLogRecord", source folders and source items are pulled from the bytes by
 * DataExtractor. The event itself is built from the PSObject by MailboxAuditLogEventConverter,
 * FillEventFolders attaches the folders and items, and the event is serialized to XML.
 * GetSerializationData produces bytes from a PSObject's base object with BinaryFormatter.
 */
using System;
using Ellavan.Common.Services;
using System.IO;
using System.Collections.Generic;
using System.Management.Automation;
using System.Runtime.Serialization.Formatters.Binary;
using Ellavan.Common.Powershell;
using Ellavan.Common.Powershell.Extensions;
using System.Xml.Serialization;
using System.Diagnostics;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
namespace Ellavan.ADA.ExchangeServer.PowershellDataConverter.MailboxAuditLog
{
    public class MailboxAuditDataConverter : PSTypeConverter
    {
        /// <summary>
        /// Returns true for every input, so sources that cannot be handled are rejected later, when
        /// DeserializeObj throws NotSupportedException.
        /// </summary>
        public override bool CanConvertFrom(object sourceValue, Type destinationType)
        {
            return true;
        }

        public override object ConvertFrom(object sourceValue,
            Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            return DeserializeObj(sourceValue, destinationType,
                formatProvider, ignoreCase);
        }

        public override bool CanConvertTo(object sourceValue, Type destinationType)
        {
            return true;
        }

        /// <summary>
        /// Does the same work as ConvertFrom; DeserializeObj receives destinationType,
        /// formatProvider and ignoreCase but never reads them.
        /// </summary>
        public override object ConvertTo(object sourceValue,
            Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            return this.DeserializeObj(sourceValue, destinationType,
                formatProvider, ignoreCase);
        }

        /// <summary>
        /// Binary-serializes psObject.BaseObject and returns the bytes boxed as object; the catch
        /// rethrows the same exception with its stack intact.
        /// </summary>
        public static object GetSerializationData(PSObject psObject)
        {
            try
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    BinaryFormatter binFormatter = new BinaryFormatter();
                    binFormatter.Serialize(memStream, psObject.BaseObject);
                    var result = memStream.ToArray();
                    return result;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A folder entry is added only when it has both "CollectionName" (stored as Id) and
        /// "CollectionValue" (stored as PathName). An item entry needs all three of "PropertyId",
        /// "PropertySubject" and "PropertyFolderPathName". Entries missing a key are skipped
        /// without notice, and a null list adds nothing, as happens when the CopyItem/MoveItem item
        /// extraction fails.
        /// </summary>
        private static void FillEventFolders(MailboxAuditLogEvent mailboxAuditLogEvent,
            List<Dictionary<string, string>> sourceFolderList,
            List<Dictionary<string, string>> sourceItemList)
        {
            if (sourceFolderList != null)
            {
                foreach (var dic in sourceFolderList)
                {
                    if (!dic.TryGetValue("CollectionName", out string temp))
                    {
                        continue;
                    }
                    if (dic.TryGetValue("CollectionValue", out string val))
                    {
                        MailboxAuditLogFolder mailboxAuditLogFolder = new MailboxAuditLogFolder();
                        mailboxAuditLogFolder.Id = temp;
                        mailboxAuditLogFolder.PathName = val;
                        mailboxAuditLogEvent.SourceFolders.Add(mailboxAuditLogFolder);
                    }
                }
            }

            if (sourceItemList != null)
            {
                foreach (var item in sourceItemList)
                {
                    if (item.TryGetValue("PropertyId", out var id) &&
                        item.TryGetValue("PropertySubject", out var subject) &&
                        item.TryGetValue("PropertyFolderPathName", out var pathName))
                    {
                        var sourceItem = new MailboxAuditLogSourceItem();
                        sourceItem.SourceItemId = id;
                        sourceItem.SourceItemSubject = subject;
                        sourceItem.SourceItemFolderPathName = pathName;
                        mailboxAuditLogEvent.SourceItems.Add(sourceItem);
                    }
                }
            }
        }

        protected object DeserializeObj(object sourceValue,
            Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            PSObject pso;
            byte[] Value;

            // Each of the three guards throws NotSupportedException: the source is not a PSObject,
            // it has no SerializationData property, or that property's value is not a byte array.
            if ((pso = sourceValue as PSObject) == null)
                throw new NotSupportedException();

            if (pso.Properties["SerializationData"] == null)
                throw new NotSupportedException();
            var temp = pso.Properties["SerializationData"].Value;

            if (!(temp is byte[]))
                throw new NotSupportedException();
            Value = temp as byte[];

            object result = null;
            // The branch is chosen by the suffix of the source's ToString text; any other type
            // falls through to plain binary deserialization below.
            if (sourceValue.ToString().EndsWith("MailboxAuditLogRecord"))
            {
                var sourceFolderList = DataExtractor.ExtractData("SourceFolders", Value);
                List<Dictionary<string, string>> sourceItemList = null;
                // CopyItem and MoveItem items are read with ExtractStringData, and a failure is
                // only logged, so the event is still produced with its folders and no items. Other
                // actions use ExtractData with no catch, so a failure there propagates.
                if (pso.Properties["ActionAlias"].Value.ToString().EqualsOrdinalIgnoreCase("CopyItem") ||
                    pso.Properties["ActionAlias"].Value.ToString().EqualsOrdinalIgnoreCase("MoveItem"))
                {
                    try
                    {
                        sourceItemList = DataExtractor.ExtractStringData("SourceItems", Value);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning("Can not convert source item Id and Subject for Mailbox audit event {0}, exception: {1}", pso.GetAttribute("Id"), ex);
                    }
                }
                else
                {
                    sourceItemList = DataExtractor.ExtractData("SourceItems", Value);
                }
                var mailboxAuditLogEvent = MailboxAuditLogEventConverter.Convert(pso);
                FillEventFolders(mailboxAuditLogEvent, sourceFolderList, sourceItemList);
                using (StringWriter outStream = new StringWriter())
                {
                    // The result is the XML text of the whole event, not the event object.
                    XmlSerializer serializer = new XmlSerializer(typeof(MailboxAuditLogEvent));
                    serializer.Serialize(outStream, mailboxAuditLogEvent);
                    result = outStream.ToString();
                }
            }
            else
            {
                // For every non-audit type, the byte array is deserialized directly, and the
                // object it produces is the result.
                BinaryFormatter bf = new BinaryFormatter();
                using (var ms = new MemoryStream(Value))
                {
                    result = bf.Deserialize(ms);
                }
            }
            return result;
        }
    }
}
