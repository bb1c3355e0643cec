/*
 * Wraps the session settings node, exposing idle timeout, session lengths, storage path,
 * free-space limit and privacy message as typed properties read and written straight on its
 * attributes. The constructor renames the node and fills each missing attribute with a default
 * before any property is used, keeping values already present untouched. GetNode returns a deep
 * copy, and Dispose releases the wrapped node the caller handed in.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigurationModel;

namespace Ellavan.UAVR.ConfigurationModel
{
    public class SessionConfigurationNode : IACNodeCompatible
    {
        public const string SessionConfigurationRoot = "SessionConfiguration";
        /// <summary>
        /// A caller-supplied node, changed in place by the constructor and setters and disposed
        /// together with this object.
        /// </summary>
        private readonly IACNode _acNode;

        /// <summary>
        /// Create an instance of SessionConfiguration object from converted
        /// node provided by user
        /// </summary>
        /// <param name="node">converted node</param>
        public SessionConfigurationNode(IACNode node)
        {
            _acNode = node;
            MakeCorrectNode();
        }

        private void MakeCorrectNode()
        {
            // Only the name is forced here; unlike the monitored-item wrappers, the node type is
            // left as found.
            if (!_acNode.Name.Equals(SessionConfigurationRoot))
            {
                _acNode.Name = SessionConfigurationRoot;
            }
            // Defaults are written only when CheckAttribute finds nothing, so a stored value, even
            // zero or empty, survives construction.
            if (_acNode.CheckAttribute(TemplateConstants.AttributeName_Session_MaxSessionIdleTimeMs) == null)
            {
                // 600000 is ten minutes on the same millisecond scale as the 3600000 marked one
                // hour below.
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_MaxSessionIdleTimeMs, 600000);
            }
            if (_acNode.CheckAttribute(TemplateConstants.AttributeName_Session_OmitMaxSessionIdleTime) == null)
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_OmitMaxSessionIdleTime, false);
            }
            if (_acNode.CheckAttribute(TemplateConstants.AttributeName_Session_TimeOnNonVideoRecord) == null)
            {
                // 300000 is five minutes on that scale; it is read back through
                // NonVideoSessionLength.
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_TimeOnNonVideoRecord, 300000);
            }
            if (_acNode.CheckAttribute(TemplateConstants.AttributeName_Session_VideoRecordTimeBeforeCut) == null)
            {
                // This attribute backs MaxSessionLength, not a property with a matching name.
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_VideoRecordTimeBeforeCut, 3600000); //1 hr
            }
            if (_acNode.CheckAttribute(TemplateConstants.AttributeName_Session_PathToPerUserDataFolder) == null)
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_PathToPerUserDataFolder, TemplateConstants.AttributeValue_Session_PathToPerUserDataFolder);
            }
            if (_acNode.CheckAttribute(TemplateConstants.AttributeName_Session_FreeSpaceLimitForRemoteControlRecord) == null)
            {
                // 524288000 bytes is 500 × 1024 × 1024, read back through MinFreeSpace as an
                // Int64.
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_FreeSpaceLimitForRemoteControlRecord, 524288000);
            }
            if (_acNode.CheckAttribute(TemplateConstants.AttributeName_Session_PrivacyMessageEnabled) == null)
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_PrivacyMessageEnabled, true);
            }
            if (_acNode.CheckAttribute(TemplateConstants.AttributeName_Session_PrivacyMessage) == null)
            {
                // The default message is two constants joined by Environment.NewLine, so the
                // separator is \r\n on Windows and \n elsewhere.
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_PrivacyMessage, String.Concat(TemplateConstants.AttributeValue_Session_PrivacyMessage1, Environment.NewLine, TemplateConstants.AttributeValue_Session_PrivacyMessage2));
            }
        }

        /// <summary>
        /// Session idle timeout
        /// </summary>
        public uint IdleTimeout
        {
            get
            {
                return _acNode.GetAttributeUInt32(TemplateConstants.AttributeName_Session_MaxSessionIdleTimeMs);
            }
            set
            {
                // The value is written as given with no range check here, so an IdleTimeout of 0
                // is stored as 0.
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_MaxSessionIdleTimeMs, value);
            }
        }
        /// <summary>
        /// Omit session idle timeout
        /// </summary>
        public bool OmitIdleTimeout
        {
            get
            {
                return _acNode.GetAttributeBool(TemplateConstants.AttributeName_Session_OmitMaxSessionIdleTime);
            }
            set
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_OmitMaxSessionIdleTime, value);
            }
        }
        /// <summary>
        /// Max. session length
        /// </summary>
        public uint MaxSessionLength
        {
            get
            {
                // Reads the VideoRecordTimeBeforeCut attribute, so with the default in place this
                // returns 3600000.
                return _acNode.GetAttributeUInt32(TemplateConstants.AttributeName_Session_VideoRecordTimeBeforeCut);
            }
            set
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_VideoRecordTimeBeforeCut, value);
            }
        }
        /// <summary>
        /// Non-video session length
        /// </summary>
        public uint NonVideoSessionLength
        {
            get
            {
                return _acNode.GetAttributeUInt32(TemplateConstants.AttributeName_Session_TimeOnNonVideoRecord);
            }
            set
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_TimeOnNonVideoRecord, value);
            }
        }
        /// <summary>
        /// Location of sessions
        /// </summary>
        public string UserStoragePath
        {
            get
            {
                // With the default in place this returns the TemplateConstants path exactly as
                // stored, with no expansion here.
                return _acNode.GetAttributeString(TemplateConstants.AttributeName_Session_PathToPerUserDataFolder);
            }
            set
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_PathToPerUserDataFolder, value);
            }
        }
        /// <summary>
        /// Min. free space(in bytes)
        /// </summary>
        public Int64 MinFreeSpace
        {
            get
            {
                return _acNode.GetAttributeInt64(TemplateConstants.AttributeName_Session_FreeSpaceLimitForRemoteControlRecord);
            }
            set
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_FreeSpaceLimitForRemoteControlRecord, value);
            }
        }
        /// <summary>
        /// Show privacy message
        /// </summary>
        public bool PrivacyMessageEnabled
        {
            get
            {
                return _acNode.GetAttributeBool(TemplateConstants.AttributeName_Session_PrivacyMessageEnabled);
            }
            set
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_PrivacyMessageEnabled, value);
            }
        }
        /// <summary>
        /// Privacy message
        /// </summary>
        public string PrivacyMessage
        {
            get
            {
                // Returns the stored text, including the newline that joins the default's two
                // parts.
                return _acNode.GetAttributeString(TemplateConstants.AttributeName_Session_PrivacyMessage);
            }
            set
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_Session_PrivacyMessage, value);
            }
        }

        /// <summary>
        /// Get copy of node data.
        /// </summary>
        /// <returns></returns>
        public IACNode GetNode()
        {
            // A deep copy owned by the caller; edits to it leave this node unchanged.
            return _acNode.CloneNode(true);
        }

        public void Dispose()
        {
            // Releases the node handed to the constructor, so later property access would use a
            // disposed node.
            if (_acNode != null)
            {
                _acNode.Dispose();
            }
        }
    }
}
