/*
 * Holds the node and attribute names that ServiceRecordNodeConverter uses to write a service
 * record into a node tree and read it back, so both directions use the same names.
 */
namespace Ellavan.CoreTransport.Services
{
    public class CoreTransportMetadataConst
    {
        public const string ServiceRecordsNodeName = "ServiceRecords";

        public const string ServiceRecordTypeNodeName = "ServiceRecord";

        public const string ServiceRecordId = "Id";

        public const string ServiceRecordRegistered = "Registered";

        public const string ServiceRecordErrorCode = "ErrorCode";

        public const string ServiceRecordMessage = "Message";

        public const string ServiceRecordLocation = "Location";

        public const string ServiceRecordSource = "Source";

        public const string ServiceRecordStatus = "Status";
    }
}
