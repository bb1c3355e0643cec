/*
 * Turns one Azure AD change and its metadata into a single audit node tree. Convert wraps the
 * result of ConvertChangeToNode in a one-element list. That method writes the event-level
 * attributes and hands subject attributes to SubjectToNodeConverter. It then adds an optional
 * object-properties child and an optional operation-details child. Operation details are built
 * through NodeCollection with a per-detail factory that picks a node shape from the detail's
 * PropertyType, and logon properties and origination are appended to that same details node. Apart
 * from the product id and the options, the converter keeps no state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.O365.AzureAdResources.PowerShellCmdletResources;
using Ellavan.O365.AzureAdResources.GenericAuditDataListeners.O365Audit;
using Ellavan.O365.AzureAdResources.EnumResources;
using Ellavan.O365.AzureAdResources.Enums;
using Ellavan.O365.AzureAdResources.ReadersAzureAdDifferenceQuery;
using Ellavan.O365.AzureAdResources.ObjectModelResources;
using Ellavan.O365.AzureAd.DiffQuery;
using Ellavan.O365.AzureAdResources.SinglePropertyResources;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Represent class AzureADChangeToNodeConverter that inherited IAuditDataToNodeConverter
    /// </summary>
    public class AzureADChangeToNodeConverter : IAuditDataToNodeConverter<AzureAdChange>, IDisposable
    {
        /// <summary>
        /// Passed to ConvertChangeToNode and written as the node's Version attribute.
        /// </summary>
        private readonly int _productId;

        private AzureAdConverterOptions _options;

        public AzureADChangeToNodeConverter(int productId)
        {
            _productId = productId;

            // Default options are used when none are supplied; their IncludeOrigination flag
            // decides whether an origination child is built.
            _options = new AzureAdConverterOptions();
        }

        public AzureADChangeToNodeConverter(
            int productId,
            AzureAdConverterOptions options)
        {
            _productId = productId;
            _options = options;
        }

        /// <summary>
        /// Nothing to release: the converter holds only an integer and an options object.
        /// </summary>
        public void Dispose()
        {
        }


        /// <summary>
        /// Converts change to node.
        /// </summary>
        /// <param name="change">The change.</param>
        /// <param name="metadata">The metadata.</param>
        /// <returns>Converted node.</returns>
        public IEnumerable<IACNode> Convert(AzureAdChange change, ChangeMetadata metadata)
        {
            // Each change always yields exactly one top-level node.
            List<IACNode> nodes = new List<IACNode>();
            nodes.Add(ConvertChangeToNode(change, metadata, _productId));
            return nodes;
        }

        private IACNode ConvertChangeToNode(IAzureAdChange change, ChangeMetadata metadata, int version)
        {
            IACNode changeNode = ACNodeFactory.CreateNode();

            changeNode.NodeType = AzureAdPsCmdletAuditing.Constants.EventEntityType;
            // Null object type or path is stored as an empty string, so these attributes are
            // always present.
            changeNode.SetAttribute(AzureAdPsCmdletAuditing.Constants.ObjectType, change.ObjectType ?? string.Empty);
            changeNode.SetAttribute(AzureAdPsCmdletAuditing.Constants.ObjectPath, change.ObjectPath ?? string.Empty);
            changeNode.SetAttribute(AzureAdPsCmdletAuditing.Constants.ActionType, (int)change.Action);
            changeNode.SetAttribute(AzureAdPsCmdletAuditing.Constants.Version, version);
            // ChangeDate and DateTimeLocal both receive the same UTC file time, counted in
            // 100-nanosecond ticks since 1601 UTC.
            changeNode.SetAttribute(AzureAdPsCmdletAuditing.Constants.ChangeDate, change.Subject.ModificationTime.ToFileTimeUtc());
            changeNode.SetAttribute(AzureAdPsCmdletAuditing.Constants.DateTimeLocal, change.Subject.ModificationTime.ToFileTimeUtc());
            changeNode.SetAttribute(AzureAdPsCmdletAuditing.Constants.DuplicateId, change.DuplicateId);

            // Guid.Empty means no membership id, so the attribute is omitted rather than written
            // as all zeros.
            if (metadata.ObjectMembershipId != Guid.Empty)
            {
                changeNode.SetAttribute(AzureAdPsCmdletAuditing.Constants.AuditItemValue, metadata.ObjectMembershipId);
            }

            changeNode.SetAttribute(AzureAdPsCmdletAuditing.Constants.AuditItemInstanceId, metadata.AuditSystemGuid);
            changeNode.SetAttribute(AzureAdPsCmdletAuditing.Constants.AuditItemWorkstation, metadata.ManagedObjectGuid);
            changeNode.SetAttribute(AzureAdPsCmdletAuditing.Constants.AuditItemWho, metadata.ManagedObjectDisplayName);
            changeNode.SetAttribute(AzureAdPsCmdletAuditing.Constants.AuditItemType, metadata.AuditItemType);
            changeNode.SetAttribute(AzureAdPsCmdletAuditing.Constants.AuditItemSource, metadata.AuditItemValue);

            // A new SubjectToNodeConverter is created per call and writes its attributes onto the
            // same change node.
            InitializeSubjectAttributes(changeNode, change, metadata);

            // The object-properties child is added only when the change has at least one object
            // property.
            if (change.ObjectProperties.Count > 0)
            {
                changeNode.AddChild(CreateObjectPropertiesNode(change));
            }

            // The details node is always built so logon and origination children can be added to
            // it, but it is attached only if the condition below holds.
            IACNode operationDetailsNode = CreateOperationDetailsNode(change);

            if (change.LogonInfo.Properties.Any())
            {
                AddLogonPropertyToNode(operationDetailsNode, change.LogonInfo);
            }

            if (_options.IncludeOrigination)
            {
                operationDetailsNode.AddChild(CreateOriginationNode(change));
            }

            // Attached when there is any change detail, any logon property or origination is
            // enabled; otherwise the empty details node is discarded.
            if (change.ChangeDetails.Count > 0 || change.LogonInfo.Properties.Count != 0 || _options.IncludeOrigination)
            {
                changeNode.AddChild(operationDetailsNode);
            }

            return changeNode;
        }

        /// <summary>
        /// Each logon property is wrapped as a Simple detail with one current value, so it renders
        /// through the same detail-node builder as ordinary change details.
        /// </summary>
        private void AddLogonPropertyToNode(IACNode targetNode, LogonInfo logonInfo)
        {
            // Guards direct calls; ConvertChangeToNode already checks for properties before
            // calling.
            if (logonInfo is null || logonInfo.Properties.Count == 0)
            {
                return;
            }

            foreach (LogonProperty property in logonInfo.Properties)
            {
                AzureAdChangeDetail detail = new AzureAdChangeDetail()
                {
                    PropertyName = property.DisplayName,
                    PropertyNameInternal = property.IntName,
                    PropertyType = DetailValueType.Simple
                };

                detail.CurrentValues.Add(new AzureAdValue
                {
                    Value = property.Value
                });
                targetNode.AddChild(CreateOriginationDetailNode(detail));
            }
        }

        /// <summary>
        /// Delegates to ACNodeTools so logon entries share the generic detail-node layout.
        /// </summary>
        private static IACNode CreateOriginationDetailNode(AzureAdChangeDetail detail)
        {
            return ACNodeTools.CreateDetailNode(detail);
        }

        private static IACNode CreateOriginationNode(IAzureAdChange change)
        {
            // OriginationProcessor first turns the change's origination into a detail collection,
            // which ACNodeTools then renders as one node.
            var originCollection = OriginationProcessor.CreateOriginationDetail(change.Origination);

            return ACNodeTools.CreateDetailNode(originCollection);
        }

        private static void InitializeSubjectAttributes(IACNode changeNode, IAzureAdChange change, ChangeMetadata metadata)
        {
            SubjectToNodeConverter converter = new SubjectToNodeConverter();
            converter.InitializeSubjectAttributes(changeNode, change, metadata);
        }

        private static IACNode CreateOperationDetailsNode(IAzureAdChange change)
        {
            // The collection's node has type Detail, and the lambda builds one child for each
            // added change detail, capturing the change so the simple case can read its action.
            NodeCollection<AzureAdChangeDetail> operationDetailNode = new NodeCollection<AzureAdChangeDetail>(
                AzureAdPsCmdletAuditing.Constants.Detail,
                changeDetail => CreateAzureAdOperationDetailsNode(change, changeDetail));

            foreach (var detail in change.ChangeDetails)
            {
                operationDetailNode.Add(detail);
            }

            return operationDetailNode.Node;
        }

        /// <summary>
        /// MultipleProperty gives a Detail node carrying only names; SingleProperty gives a Value
        /// node with the first previous and current values; any other type is handled as a simple
        /// value that depends on the action.
        /// </summary>
        private static IACNode CreateAzureAdOperationDetailsNode(IAzureAdChange change, AzureAdChangeDetail detail)
        {
            if (detail.PropertyType == DetailValueType.MultipleProperty)
            {
                return CreateChildDetailNode(detail, AzureAdPsCmdletAuditing.Constants.Detail);
            }

            if (detail.PropertyType == DetailValueType.SingleProperty)
            {
                return CreateSinglePropertyNode(detail);
            }

            return CreateSimpleOperationDetailsNode(detail, change.Action);
        }

        private static IACNode CreateSinglePropertyNode(AzureAdChangeDetail detail)
        {
            // Unlike the simple case, the first previous value is written whatever the action
            // type.
            IACNode simpleOperationDetailsNode = CreateChildDetailNode(detail, AzureAdPsCmdletAuditing.Constants.Value);

            if (detail.PreviousValues.Any())
            {
                simpleOperationDetailsNode.SetAttribute(
                    AzureAdPsCmdletAuditing.Constants.PreviousValue,
                    detail.PreviousValues.First().Value ?? string.Empty);
            }


            if (detail.CurrentValues.Any())
            {
                simpleOperationDetailsNode.SetAttribute(
                    AzureAdPsCmdletAuditing.Constants.CurrentValue,
                    detail.CurrentValues.First().Value ?? string.Empty);
            }

            return simpleOperationDetailsNode;
        }

        private static IACNode CreateSimpleOperationDetailsNode(AzureAdChangeDetail detail, ActionType actionType)
        {
            IACNode simpleOperationDetailsNode = CreateChildDetailNode(detail, AzureAdPsCmdletAuditing.Constants.Value);

            // For Created actions no previous value is written, even if the detail carries one.
            if (actionType != ActionType.Created)
            {
                if (detail.PreviousValues.Any())
                {
                    simpleOperationDetailsNode.SetAttribute(
                        AzureAdPsCmdletAuditing.Constants.PreviousValue,
                        detail.PreviousValues[0].Value ?? string.Empty);
                }
            }

            // With no current value but some previous value, CurrentValue is set to empty. For
            // example, previous ["a"] and current [] on an update give PreviousValue "a" and
            // CurrentValue "".
            if (detail.CurrentValues.Any())
            {
                simpleOperationDetailsNode.SetAttribute(
                    AzureAdPsCmdletAuditing.Constants.CurrentValue,
                    detail.CurrentValues[0].Value ?? string.Empty);
            }
            else if (detail.PreviousValues.Any())
            {
                simpleOperationDetailsNode.SetAttribute(
                    AzureAdPsCmdletAuditing.Constants.CurrentValue,
                    string.Empty);
            }

            return simpleOperationDetailsNode;
        }

        private static IACNode CreateChildDetailNode(AzureAdChangeDetail detail, string nodeType)
        {
            // Shared builder for detail nodes: it sets the node type and the internal and display
            // property names, and callers add the values.
            IACNode detailNode = ACNodeFactory.CreateNode();
            detailNode.NodeType = nodeType;

            // The internal name is written only when it is non-empty.
            if (!string.IsNullOrEmpty(detail.PropertyNameInternal))
            {
                detailNode.SetAttribute(AzureAdPsCmdletAuditing.Constants.PropertyNameInternal, detail.PropertyNameInternal);
            }

            if (string.IsNullOrEmpty(detail.PropertyName))
            {
                // Only a warning is traced; the node is still built with a fallback name.
                Trace.TraceWarning($"PropertyName not found for: " + (detail?.PropertyNameInternal));
            }

            // The fallback applies only to null. A PropertyName of "" with internal name "x"
            // writes "", while a null PropertyName writes "x".
            detailNode.SetAttribute(
                AzureAdPsCmdletAuditing.Constants.PropertyName,
                detail.PropertyName ?? detail.PropertyNameInternal ?? string.Empty);


            return detailNode;
        }

        private static IACNode CreateObjectPropertiesNode(IAzureAdChange change)
        {
            // Each object property becomes a Detail child whose value is its values joined into
            // one string.
            NodeCollection<DictionaryEntry> propertiesNodes = new NodeCollection<DictionaryEntry>(
                AzureAdPsCmdletAuditing.Constants.Detail,
                CreatePropertiesNode);

            foreach (var objProps in change.ObjectProperties)
            {
                // The key and joined values are packed into a DictionaryEntry, which is the item
                // type CreatePropertiesNode accepts.
                propertiesNodes.Add(new DictionaryEntry(objProps.Key, CommaSeparateString(objProps.Values)));
            }

            return propertiesNodes.Node;
        }

        private static IACNode CreatePropertiesNode(DictionaryEntry property)
        {
            IACNode propertyNode = ACNodeFactory.CreateNode();
            propertyNode.NodeType = AzureAdPsCmdletAuditing.Constants.Detail;
            propertyNode.SetAttribute(
                AzureAdPsCmdletAuditing.Constants.PropertyName,
                property.Key.ToString());
            propertyNode.SetAttribute(
                AzureAdPsCmdletAuditing.Constants.Value,
                property.Value?.ToString() ?? string.Empty);

            return propertyNode;
        }

        /// <summary>
        /// Joins with a comma and no spaces, so ["a","b"] gives "a,b", and an empty list gives null
        /// instead of "".
        /// </summary>
        private static string CommaSeparateString(IList<string> value)
        {
            if (!value.Any())
            {
                return null;
            }

            string result = string.Join(",", value.ToArray());
            return result;
        }
    }
}
