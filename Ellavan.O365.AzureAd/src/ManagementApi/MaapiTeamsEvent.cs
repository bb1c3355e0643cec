/*
 * Holds one Teams audit record as produced by MaapiTeamsConverter, adding Teams-specific data on
 * top of the base AuditLogEvent. Every scalar member is a plain property over a private backing
 * field with no validation or conversion, so values are stored exactly as the converter sets them
 * and unset strings stay null. The two collections are public fields created empty with the
 * object, which lets the converter append to them without null checks.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.AzureAd.ManagementApi.Converter;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class MaapiTeamsEvent : AuditLogEvent
    {
        //additional teams fields
        private string _addOnGuid, _addOnName;
        /// <summary>
        /// The converter sets this to Unknown when the source text does not name a defined member.
        /// </summary>
        private TeamsAddOnType _addOnType;
        private string _channelGuid, _channelName;

        /// <summary>
        /// MessageURLs keeps the JSON property's single string value as it arrives; it is not split
        /// into separate links.
        /// </summary>
        private string _messageId, _messageURLs;
        private string _name;
        /// <summary>
        /// The converter assigns this with a case-sensitive Enum.Parse, so it may hold a numeric
        /// value outside the named members.
        /// </summary>
        private UserType _userType;
        private string _newValue, _oldValue;
        private string _subscriptionId;
        private string _tabType;
        private string _teamGuid, _teamName;
        private string _userKey, _userId;
        /// <summary>
        /// Stays at the default Guid when the source value cannot be parsed.
        /// </summary>
        private Guid _organizationId;
        private AuditLogRecordType _recordType;
        private string _clientIpAddress;
        private string _workload;

        public string AddOnGuid
        {
            get { return _addOnGuid; }
            set { _addOnGuid = value; }
        }

        public string AddOnName
        {
            get { return _addOnName; }
            set { _addOnName = value; }
        }

        public TeamsAddOnType AddOnType
        {
            get { return _addOnType; }
            set { _addOnType = value; }
        }

        public string ChannelGuid
        {
            get { return _channelGuid; }
            set { _channelGuid = value; }
        }

        public string ChannelName
        {
            get { return _channelName; }
            set { _channelName = value; }
        }

        public string MessageId
        {
            get { return _messageId; }
            set { _messageId = value; }
        }
        public string MessageURLs
        {
            get { return _messageURLs; }
            set { _messageURLs = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public UserType UserType
        {
            get { return _userType; }
            set { _userType = value; }
        }

        public string NewValue
        {
            get { return _newValue; }
            set { _newValue = value; }
        }

        public string OldValue
        {
            get { return _oldValue; }
            set { _oldValue = value; }
        }

        public string SubscriptionId
        {
            get { return _subscriptionId; }
            set { _subscriptionId = value; }
        }
        public string TabType
        {
            get { return _tabType; }
            set { _tabType = value; }
        }

        public string TeamGuid
        {
            get { return _teamGuid; }
            set { _teamGuid = value; }
        }

        public string TeamName
        {
            get { return _teamName; }
            set { _teamName = value; }
        }

        public string UserKey
        {
            get { return _userKey; }
            set { _userKey = value; }
        }

        public string UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public Guid OrganizationId
        {
            get { return _organizationId; }
            set { _organizationId = value; }
        }

        public AuditLogRecordType RecordType
        {
            get { return _recordType; }
            set { _recordType = value; }
        }

        public string ClientIpAddress { get => _clientIpAddress; set => _clientIpAddress = value; }

        public string Workload { get => _workload; set => _workload = value; }

        /// <summary>
        /// These are public fields rather than properties, each initialized once per event; callers
        /// get the live list, so additions made by any caller are visible to all others.
        /// </summary>
        public List<TeamsMember> Members = new List<TeamsMember>();
        public List<TeamsProperty> ExtraProperties = new List<TeamsProperty>();
    }
}
