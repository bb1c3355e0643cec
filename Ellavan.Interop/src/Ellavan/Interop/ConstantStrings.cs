// Part of Ellavan.Interop, missing from the tree and written from its caller (175 MailSender): the
// names of the e-mail client's sending options and of its send result (the result names are 096's
// e-mail client constants).
using Client = Ellavan.Interop.EmailNotificationClient.Constants;

namespace Ellavan.Interop
{
    public static class ConstantStrings
    {
        // Sending options and the summary (NotificationChanges) node.
        public const string EMAIL_SENDING_OPTIONS = Client.CollectorDataNodeName;
        public const string COLLECTORGUID_ATTR_NAME = Client.CollectorGUIDAttributeName;
        public const string EMAILSUBJECT_ATTR_NAME = Client.EmailSubjectAttributeName;
        public const string INSTANCENAME_ATTR_NAME = Client.CollectorNameAttributeName;
        public const string ATTACHASCSV_ATTR_NAME = Client.ContainsChangesInAttachmentAttributeName;
        public const string USECOMPRESSION_ATTR_NAME = Client.CompressAttachmentAttributeName;
        public const string USEHTML_ATTR_NAME = "UseHtml";
        public const string TASKSTATUS_ATTRIBUTE_NAME = Client.StateAttributeName;
        public const string DEPLOYMENT_CONFIG_NODE_NAME = Client.MetadataNodeName;
        public const string VALUE_ATTRIBUTE = "Value";

        // The send result.
        public const string STATUS_PROPERTY_NAME = Client.AttrSendEmailResult;
        public const string STATUS_OK = Client.ResultAcceptedValue;
        public const string STATUS_PART = Client.ResultBusyValue;
        public const string STATUS_FATAL_ERROR = Client.ResultErrorValue;
        public const string CHILDREN_NODE_NAME = Client.NodeSendEmailDetails;
        public const string CHANNEL_ERROR_ATTRIBUTE_NAME = Client.AttrErrorCode;
        public const string NONE = Client.SendEmailSuccededForAddress;
    }
}
