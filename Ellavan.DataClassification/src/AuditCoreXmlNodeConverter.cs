/*
 * Maps configuration-store nodes to settings objects and back. Reading goes top down: a monitoring
 * plans node yields one MonitoringPlan per child. Each child's name must parse as a Guid, its
 * ReportingSettings child supplies the database name, and its AuditedSystems children become data
 * sources, each holding its ScopeItems children as items. Connection settings and record name
 * mappings are read straight from node attributes named in ConfigStorePaths. The two writers set
 * attributes on a template node passed in by the caller and return that same node, so no new node
 * is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.DataClassification.Configuration;

namespace Ellavan.DataClassification
{
    public class AuditCoreXmlNodeConverter
    {
        /// <summary>
        /// Reads the same five attribute names that ConverConnectonToIAcNodeFromTemplate writes.
        /// </summary>
        public static Connection ConvertToConnection(IACNode sqlSettingsNode)
        {
            var connection                     = new Connection();
            connection.SqlServer               = sqlSettingsNode.GetAttributeString(ConfigStorePaths.SqlConnectionSqlServerAttribute);
            connection.IntegratedSecurity      = sqlSettingsNode.GetAttributeBool(ConfigStorePaths.SqlConnectionWindowsAuthenticationAttribute);
            connection.UserID                  = sqlSettingsNode.GetAttributeString(ConfigStorePaths.SqlConnectionUserNameAttribute);
            connection.Password                = sqlSettingsNode.GetAttributeString(ConfigStorePaths.SqlConnectionPasswordAttribute);
            connection.DatabaseName            = sqlSettingsNode.GetAttributeString(ConfigStorePaths.SqlConnectionDatabaseAttribute);
            return connection;
        }

        /// <summary>
        /// Overwrites the template's five connection attributes and returns the same instance, so
        /// the caller's template object is changed too; reusing one template for two connections
        /// leaves it holding the second.
        /// </summary>
        public static IACNode ConverConnectonToIAcNodeFromTemplate(Connection connection, IACNode template)
        {
            template.SetAttribute(ConfigStorePaths.SqlConnectionSqlServerAttribute, connection.SqlServer);
            template.SetAttribute(ConfigStorePaths.SqlConnectionWindowsAuthenticationAttribute, connection.IntegratedSecurity);
            template.SetAttribute(ConfigStorePaths.SqlConnectionUserNameAttribute, connection.UserID);
            template.SetAttribute(ConfigStorePaths.SqlConnectionPasswordAttribute, connection.Password);
            template.SetAttribute(ConfigStorePaths.SqlConnectionDatabaseAttribute, connection.DatabaseName);
            return template;
        }
        
        /// <summary>
        /// Only the Enabled attribute is set; every other attribute on the template is left as it
        /// was.
        /// </summary>
        public static IACNode ConverEnableServiceToIAcNodeFromTemplate(bool enable, IACNode template)
        {
            template.SetAttribute(ConfigStorePaths.DdcServiceEnableAttribute, enable);
            return template;
        }

        public static MonitoringPlanConfiguration ConvertToMonitoringPlans(IACNode monitoringPlansNode)
        {
            var monitoringPlansConfiguration = new MonitoringPlanConfiguration();
            // Select is lazy, so the Guid parsing and child lookups run only when MonitoringPlans
            // is enumerated, and again on each enumeration; a plan node whose name is not a Guid
            // throws FormatException at that later point, not here.
            monitoringPlansConfiguration.MonitoringPlans = monitoringPlansNode.ChildrenDict.Values.Select(node => new MonitoringPlan
            {
                Guid = new Guid(node.GetName()),
                Name = node.GetAttributeString(ConfigStorePaths.MonitoringPlanNameAttribute),
                Database = getDatabase(node.GetChildByName(ConfigStorePaths.ReportingSettingsRootName)),
                DataSources = getDataSources(node.GetChildByName(ConfigStorePaths.AuditedSystemsRootName)),
            });
            return monitoringPlansConfiguration;
        }

        public static RecordNamesMapping ConvertToRecordNamesMapping(IACNode recordNamesMappingNode)
        {
            var nameMapping = new RecordNamesMapping();
            // One RecordNameMapping is added per child node, in dictionary enumeration order; a
            // node with no children gives an empty NamesMapping.
            foreach (var keyValuePair in recordNamesMappingNode.ChildrenDict)
            {
                nameMapping.NamesMapping.Add(GetRecordNameMapping(keyValuePair.Value));
            }
            return nameMapping;
        }

        /// <summary>
        /// Also deferred: each child of the AuditedSystems node becomes one data source only when
        /// the result is enumerated.
        /// </summary>
        private static IEnumerable<MonitoringPlanDataSource> getDataSources(IACNode node)
        {
            return node.GetChildrenDict().Values.Select(getDataSource);
        }

        private static MonitoringPlanDatabase getDatabase(IACNode node)
        {
            var database = new MonitoringPlanDatabase
            {
                Database = node.GetAttributeString(ConfigStorePaths.SqlConnectionDatabaseAttribute),
            };
            return database;
        }

        /// <summary>
        /// The node's name is parsed as a Guid for Type, so an audited-system child with any other
        /// name throws once enumerated; Items is another deferred query over its ScopeItems
        /// children.
        /// </summary>
        private static MonitoringPlanDataSource getDataSource(IACNode node)
        {
            var dataSource = new MonitoringPlanDataSource
            {
                Type = new Guid(node.Name),
                Enabled = node.GetAttributeBool(ConfigStorePaths.AuditedSystemEnableAttribute),
                Items = node.GetChildByName(ConfigStorePaths.ScopeItemsRootName).GetChildrenDict().Values.Select(getDataSourceItem),
            };
            return dataSource;
        }

        /// <summary>
        /// The item's type comes from the node's own NodeType rather than an attribute; only its
        /// value is read from the ScopeItemValue attribute.
        /// </summary>
        private static MonitoringPlanItem getDataSourceItem(IACNode node)
        {
            var dataSourceItem = new MonitoringPlanItem
            {
                Type = node.NodeType,
                Value = node.GetAttributeString(ConfigStorePaths.ScopeItemValueAttribute),
            };
            return dataSourceItem;
        }

        /// <summary>
        /// Each child node carries both names as attributes, read here under AuditorName and
        /// DdcName.
        /// </summary>
        private static RecordNameMapping GetRecordNameMapping(IACNode node)
        {
            var recordNameMapping = new RecordNameMapping
            {
                EllavanAuditorName = node.GetAttributeString(ConfigStorePaths.RecordNameMappingServerNameInNANodeName),
                DataClassificationName = node.GetAttributeString(ConfigStorePaths.RecordNameMappingServerNameInIXDEVONodeName),
            };
            return recordNameMapping;
        }
    }
}
