/*
 * Reads the SIT session status for one data source type from the configuration store into a
 * SitSessionStatusConfiguration. The node path is formatted from a fixed store path and the data
 * source type guid. TryRead fetches that node through the config server factory and reads its
 * state and status time attributes. It then builds one SitSessionStatus from each child of the
 * node's database child. Read wraps TryRead and returns whatever it filled in.
 */
namespace Ellavan.DataClassification
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CommonAPI.Common;
    using AuditCore;

    public class SitSessionDataReader : IDdcConfigurationProvider<SitSessionStatusConfiguration>
    {
        private readonly Guid m_supportedDataSourceType;
        /// <summary>
        /// Maps stored state strings to SitState; any string not listed here reads as Undefined.
        /// </summary>
        private readonly Dictionary<string, SitState> m_states;

        public SitSessionDataReader(Guid supportedDataSourceType)
        {
            m_supportedDataSourceType = supportedDataSourceType;

            m_states = new Dictionary<string, SitState>
            {
                { ConfigStorePaths.StateCompletedValue, SitState.Completed }
            };
        }

        private string GetSitStatusNodePath()
        {
            return ReadSitStatusNodePath(m_supportedDataSourceType) ?? string.Empty;
        }

        public bool TryRead(out SitSessionStatusConfiguration sitSessionStatusConfiguration)
        {
            // Created before any check, so a caller given false still gets an object, with Status
            // Undefined and SitSessions null when no node exists.
            sitSessionStatusConfiguration = new SitSessionStatusConfiguration();

            var dcNode = ReadDcNode(GetSitStatusNodePath());
            if (dcNode == null)
            {
                return false;
            }

            sitSessionStatusConfiguration.Status = ReadStatus(dcNode);

            var statusDateTime = dcNode.GetAttributeString(ConfigStorePaths.StatusDateTimeAttribute, string.Empty);
            sitSessionStatusConfiguration.StatusDateTime =
                !string.IsNullOrEmpty(statusDateTime) ? (DateTime?) ParseDateTimeFromString(statusDateTime) : null;

            var sitSessionStatusNode = dcNode.GetChildByName(ConfigStorePaths.SitStatusDatabaseNodeName);

            if (sitSessionStatusNode == null)
            {
                // By this point Status and StatusDateTime are already set, so a false result here
                // can still carry them.
                return false;
            }

            // Children without a usable zero-session reference come back null and are dropped, so
            // the list can be shorter than the child count, or empty.
            sitSessionStatusConfiguration.SitSessions =
                sitSessionStatusNode.GetChildrenDict().Values
                    .Select(CreateSitSessionStatus)
                    .Where(sitSessionStatus => sitSessionStatus != null)
                    .ToList();

            return true;
        }

        private SitState ReadStatus(IACNode dcNode)
        {
            var statusString = dcNode.GetAttributeString(ConfigStorePaths.StateAttribute);
            // Looks up the key before indexing, so unknown values give Undefined instead of a
            // KeyNotFoundException.
            return !m_states.ContainsKey(statusString) ? SitState.Undefined : m_states[statusString];
        }

        public SitSessionStatusConfiguration Read()
        {
            SitSessionStatusConfiguration dc;
            // The success flag is discarded, so callers cannot tell a missing node from an empty
            // or partial read.
            TryRead(out dc);
            return dc;
        }

        public void Write(SitSessionStatusConfiguration dcs)
        {
            throw new NotImplementedException();
        }

        private IConfigServer GetConfigServer()
        {
            return ConfigServerFactory.GetInstance();
        }

        private SitSessionStatus CreateSitSessionStatus(IACNode sitStatusNode)
        {
            // The attribute's value names a child node and also becomes the session Guid, so it
            // must parse as a Guid or the constructor below throws.
            var identity = sitStatusNode.GetAttributeString(ConfigStorePaths.SitStatusZeroSessionAttribute, string.Empty);

            if (string.IsNullOrEmpty(identity))
            {
                return null;
            }

            var zeroSessionNode = sitStatusNode.GetChildByName(identity);
            if (zeroSessionNode == null)
            {
                return null;
            }

            var time = GetTime(zeroSessionNode);

            return new SitSessionStatus
            {
                Identity = new Guid(identity),
                Time = ParseDateTimeFromString(time)
            };
        }

        private IACNode ReadDcNode(string path)
        {
            var configServer = GetConfigServer();

            var dcNode = configServer.RetrieveByPathIfExists(path);

            return dcNode;
        }

        private DateTime ParseDateTimeFromString(string time)
        {
            // Parses the ISO text and then converts it to UTC, so every time it returns is in UTC.
            return IsoDateTimeParser.Parse(time, IsoDateTimeParser.IsoFormatType.AsSObject).ToUniversalTime();
        }

        private string GetTime(IACNode node)
        {
            // Prefers the last-completed time and falls back to the session time only when that
            // attribute is absent.
            return node.AttributesDict.ContainsKey(ConfigStorePaths.SitStatusLastCompletedDateTimeAttribute)
                ? node.GetAttributeString(ConfigStorePaths.SitStatusLastCompletedDateTimeAttribute)
                : node.GetAttributeString(ConfigStorePaths.SitStatusSessionTimeAttribute);
        }

        /// <summary>
        /// Static and public so a path can be built from a data source type without a reader
        /// instance.
        /// </summary>
        public static string ReadSitStatusNodePath(Guid supportedDataSourceType)
        {
            return String.Format(global::ConfigStringResolver.dk(1281779917), ConfigStorePaths.SitStatusNodePath, supportedDataSourceType);
        }
    }
}
