/*
 * Converts service records to and from IACNode trees. A sequence becomes one ServiceRecords parent
 * with a child node per record. Each child stores the record's fields as attributes, with
 * Registered as a UTC file time and Status as its integer value. ConvertFromNode reads one such
 * child back, and a field keeps its ServiceRecord default when its attribute is absent, empty or
 * unparsable.
 */
namespace Ellavan.CoreTransport.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Ellavan.AuditCore;
    using Ellavan.Auditing.Services.EllavanLogging;

    public static class ServiceRecordNodeConverter
    {
        public static IACNode ConvertToNode(IEnumerable<ServiceRecord> records)
        {
            IACNode temp = null; ;
            
            var result = ACNodeFactory.CreateNode(CoreTransportMetadataConst.ServiceRecordsNodeName);

            foreach (var record in records)
            {
                // Children are added in the order the sequence yields records, so the parent keeps
                // that order.
                var n = ServiceRecordNodeConverter.ConvertToNode(record);
                temp = n;
                result.AddChild(temp);
            }

            return result;
        }

        public static IACNode ConvertToNode(ServiceRecord record)
        {
            // The node name is a fresh random Guid on every call, so converting the same record
            // twice gives two differently named nodes; the record's own id travels in the Id
            // attribute.
            var result = ACNodeFactory.CreateNode(Guid.NewGuid().ToString(), CoreTransportMetadataConst.ServiceRecordTypeNodeName);
            result.SetAttribute(CoreTransportMetadataConst.ServiceRecordId, record.Id);

            result.SetAttribute(CoreTransportMetadataConst.ServiceRecordErrorCode, record.ErrorCode);
            result.SetAttribute(CoreTransportMetadataConst.ServiceRecordLocation, record.Location);
            result.SetAttribute(CoreTransportMetadataConst.ServiceRecordMessage, record.Message);
            result.SetAttribute(CoreTransportMetadataConst.ServiceRecordSource, record.Source);
            // ToFileTimeUtc counts 100-nanosecond intervals since 1601 UTC and throws for earlier
            // dates. ConvertFromNode reverses the value with FromFileTimeUtc.
            result.SetAttribute(CoreTransportMetadataConst.ServiceRecordRegistered, record.Registered.ToFileTimeUtc());
            result.SetAttribute(CoreTransportMetadataConst.ServiceRecordStatus, (int)record.Status);

            return result;
        }

        public static ServiceRecord ConvertFromNode(IACNode node)
        {
            var rec = new ServiceRecord();

            // A missing or malformed Id leaves rec.Id at its default.
            if (Guid.TryParse(node.GetAttributeString(CoreTransportMetadataConst.ServiceRecordId), out var recId))
            {
                rec.Id = recId;
            }

            // Any failure reading or converting Registered is only traced as a warning, and
            // rec.Registered keeps its default.
            try
            {
                var recDate = node.GetAttributeInt64(CoreTransportMetadataConst.ServiceRecordRegistered);
                rec.Registered = DateTime.FromFileTimeUtc(recDate);
            }
            catch (Exception)
            {
                Trace.TraceWarning("Failed to get '{0}' attribute from node", CoreTransportMetadataConst.ServiceRecordRegistered);
            }

            var errCode = node.GetAttributeString(CoreTransportMetadataConst.ServiceRecordErrorCode);
            // Empty and absent values are treated alike, so a record written with an empty
            // ErrorCode reads back with the default instead.
            if (!string.IsNullOrEmpty(errCode))
            {
                rec.ErrorCode = errCode;
            }

            var message = node.GetAttributeString(CoreTransportMetadataConst.ServiceRecordMessage);
            if (!string.IsNullOrEmpty(message))
            {
                rec.Message = message;
            }

            var source = node.GetAttributeString(CoreTransportMetadataConst.ServiceRecordSource);
            if (!string.IsNullOrEmpty(source))
            {
                rec.Source = source;
            }

            var location = node.GetAttributeString(CoreTransportMetadataConst.ServiceRecordLocation);
            if (!string.IsNullOrEmpty(location))
            {
                rec.Location = location;
            }

            // Enum.TryParse accepts a member name, with case ignored, or numeric text, so an
            // integer written by ConvertToNode can map back; a number with no defined member still
            // parses.
            if (Enum.TryParse<Status>(node.GetAttributeString(CoreTransportMetadataConst.ServiceRecordStatus), true, out var status))
            {
                rec.Status = status;
            }

            return rec;
        }
    }
}
