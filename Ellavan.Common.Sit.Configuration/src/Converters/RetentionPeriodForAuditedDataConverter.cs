/*
 * Reads the retention period for audited data from the AuditArchive child of the common settings
 * node. It falls back to the value given at construction when the node is null, the child is
 * absent or the attribute is missing.
 */
using Ellavan.Common.Sit.Converter;
using Ellavan.AuditCore;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class RetentionPeriodForAuditedDataConverter : IConverter<IACNode, int>
    {
        private readonly int _retentionPeriodForAuditedData;

        public RetentionPeriodForAuditedDataConverter(int defaultValue)
        {
            _retentionPeriodForAuditedData = defaultValue;
        }
        public int Convert(IACNode commonNode)
        {
            int retentionPeriodForAuditedData;
            using (var nodeAuditArchive = commonNode != null ? commonNode.CheckChildByName(NodesReader.NodeNames.Root.CommonSettings.AuditArchive.Name) : null)
            {

                if (nodeAuditArchive == null)
                {
                    return _retentionPeriodForAuditedData;
                }

                // Example: constructed with 30 and given an AuditArchive child that lacks the
                // attribute, Convert returns 30.
                retentionPeriodForAuditedData = nodeAuditArchive.GetAttributeInt32(NodesReader.NodeNames.Root.CommonSettings.AuditArchive.RetentionPeriodForAuditedData, _retentionPeriodForAuditedData);

            }
            return retentionPeriodForAuditedData;

        }
    }
}
