/*
 * Records in the configuration server which session times one monitoring plan has in the database.
 * Each update opens the audit data node and clears the plan's database status node. It then adds
 * one child per session holding its time in round-trip format, marks the zero session's child by
 * name on the parent, and stores the parent.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.SIT.Status
{
    public class SitStatusManager
    {
        public const string SitStatusRootPath = @"\SITStatuses\StateInTimeStatus";

        public const string DatabaseNodeName = "Database";

        public const string SessionTimeDateTimeAttribute = "SessionTime";

        public const string ZeroSessionAttribute = "ZeroSession";

        private readonly IConfigServer _configServer;

        private readonly string _monitoringPlanId;

        public SitStatusManager(IConfigServer configServer, string monitoringPlanId)
        {
            _configServer = configServer;
            _monitoringPlanId = monitoringPlanId;
        }

        public string CollectorStatusNodePath => SitStatusRootPath + "\\CollectorMonitoring";

        /// <summary>
        /// Each monitoring plan gets its own node, keyed by the id given to the constructor.
        /// </summary>
        public string DatabaseStatusNodePath => SitStatusRootPath + "\\DatabaseMonitoring\\" + _monitoringPlanId;

        /// <summary>
        /// Update SIT status after zero-session commit.
        /// </summary>
        public void UpdateDatabaseState(DateTime zeroSession)
        {
            // The zero session is the only session here, so its child is the one marked.
            UpdateDatabaseState(new[] { zeroSession }, zeroSession);
        }

        /// <summary>
        /// Update SIT status after additional session commit.
        /// </summary>
        public void UpdateDatabaseState(IEnumerable<DateTime> sessions, DateTime zeroSesson)
        {
            using (var statusNode = _configServer.RetrieveByPath(ConfigurationServerPaths.AuditData))
            using (var collectorStatusNode = statusNode.GetChildNodeByPath(CollectorStatusNodePath))
            using (var databaseStatusNode = statusNode.GetChildNodeByPath(DatabaseStatusNodePath))
            {
                // Even it creates node is may consider as a healthy state.
                // Because when one of databases is selected it creates new session nodes.
                databaseStatusNode.RemoveAllChildren();
                foreach (var session in sessions)
                {
                    var node = ACNodeFactory.CreateNode();
                    node.SetAttribute(SessionTimeDateTimeAttribute, session.ToString("o"));
                    databaseStatusNode.AddChild(node);
                    // DateTime equality compares ticks only, so the mark needs an exact time
                    // match; when several sessions match, the last one's name is kept.
                    if (session == zeroSesson)
                    {
                        databaseStatusNode.SetAttribute(ZeroSessionAttribute, node.Name);
                    }
                }

                _configServer.Store(databaseStatusNode);
                Logger.Info("Update database state: " + databaseStatusNode.ToStringPresentation(true));
            }
        }
    }
}
