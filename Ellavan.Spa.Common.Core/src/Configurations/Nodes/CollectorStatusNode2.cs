/*
 * Maps a CollectorStatus to and from one configuration node. Top-level values are attributes of
 * that node, and per-item states are children of an item-statuses child, one child per item named
 * by its key. Reading needs the StatusDateTime attribute and never creates nodes. Writing
 * validates State, sets or deletes each attribute according to its value, and rebuilds the item
 * list from scratch. Only the in-memory node changes here; CollectorStatusNode persists it
 * afterwards through its server.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public sealed class CollectorStatusNode2 : ICollectorStatusNode
    {
        /// <summary>
        /// _ownsNode decides whether Dispose releases _node; CollectorStatusNode always passes
        /// true.
        /// </summary>
        private readonly IACNode _node;
        private readonly bool _ownsNode;

        public CollectorStatusNode2(IACNode source, bool ownsNode)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            _node = source;
            _ownsNode = ownsNode;
        }

        /// <summary>
        /// Returns _node.ShallowCopy() instead of _node; CollectorStatusNode.Store disposes
        /// whatever it receives from here.
        /// </summary>
        public IACNode TryGetNode()
        {
            return _node.ShallowCopy();
        }

        public CollectorStatus TryGetStatus()
        {
            // A node without StatusDateTime is reported as having no status at all, even if State
            // or other attributes are present.
            if (!_node.AttributeExists(Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem
                .Status.StatusDateTime
            ))
                return null;

            // State, LastState and Description come back as null when their attributes are
            // missing; the time is parsed from the ISO text that StorePrimaryInfo writes.
            var result = new CollectorStatus
            {
                Time = TimeUtils.ParseFromIsoFormat(_node.GetAttributeString(
                        Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status
                            .StatusDateTime
                    )
                ),
                State = _node.GetAttributeString(
                    Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.State,
                    null
                ),
                LastState = _node.GetAttributeString(
                    Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.LastState,
                    null
                ),
                Description = _node.GetAttributeString(
                    Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.Description,
                    null
                )
            };

            FillItemStatuses(result);

            return result;
        }

        /// <summary>
        /// Reads without creating the item-statuses child, so when that child is absent ItemStates
        /// is left as CollectorStatus constructed it. Each child's name becomes the dictionary key,
        /// and a child missing an attribute leaves that ItemState field unset.
        /// </summary>
        private void FillItemStatuses(CollectorStatus result)
        {
            using (var node = GetItemStatusesNodeIfExists(false))
            {
                if (node == null)
                    return;

                foreach (var child in node.ChildrenDict)
                {
                    var status = new ItemState();

                    var attr = TryGetStateAttribute(child.Value);
                    if (attr != null)
                        status.State = attr.GetString();

                    attr = TryGetLastStateAttribute(child.Value);
                    if (attr != null)
                        status.LastState = attr.GetString();

                    result.ItemStates.Add(child.Key, status);
                }
            }
        }

        private IACNode GetItemStatusesNodeIfExists(bool createIfNotExists)
        {
            var node = _node.CheckChildByName(Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus
                .AuditSystem.Status.ItemStatuses.Name
            );

            // Only the write path, StoreItemStatuses, passes true.
            if (node == null && createIfNotExists)
                node = CreateItemStatusesNode();

            return node;
        }

        private IACNode CreateItemStatusesNode()
        {
            return _node.AddChild(
                Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.ItemStatuses.Name
            );
        }

        private static IACNodeAttribute TryGetStateAttribute(IACNode node)
        {
            return node.CheckAttribute(
                Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.ItemStatuses.State
            );
        }

        private static IACNodeAttribute TryGetLastStateAttribute(IACNode node)
        {
            return node.CheckAttribute(
                Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.ItemStatuses
                    .LastState
            );
        }

        /// <summary>
        /// State null throws. An empty State removes both State and Description. Otherwise State is
        /// set, and Description is set only when non-null, so a null Description keeps the stored
        /// one. A null LastState removes it, and any other value, even empty, is set. Example:
        /// State "" with LastState "Done" leaves no State or Description and sets LastState to
        /// "Done". StatusDateTime and the item statuses are then always rewritten.
        /// </summary>
        public void SetStatus(CollectorStatus status)
        {
            if (status == null)
                throw new ArgumentNullException(nameof(status));

            if (status.State == null)
                throw new ArgumentException("'status' argument doesn't contain 'State' value");

            if (status.State.Length == 0)
            {
                DeleteStateIfExists();
                DeleteDescriptionIfExists();
            }
            else
            {
                StoreState(status.State);
                StoreDescription(status.Description);
            }

            if (status.LastState != null)
                StoreLastState(status.LastState); // storing only setted LastState.
            else
                DeleteLastStateIfExists(); // deleting LastState attr if it is exists.

            StorePrimaryInfo(status.Time);
            StoreItemStatuses(status.ItemStates);
        }

        /// <summary>
        /// A null state fails inside SetStatus before the extra time is touched.
        /// LastDataCollectionTime is written here, but TryGetStatus does not read it back.
        /// </summary>
        public void SetDefaultDataCollectionStatus(DefaultDataCollectionCollectorStatus state)
        {
            SetStatus(state);
            StoreLastDataCollectionTime(state.LastDataCollectionTime);
        }

        /// <summary>
        /// Disposes the wrapped node only when this instance was created as its owner.
        /// </summary>
        public void Dispose()
        {
            if (_ownsNode)
                _node?.Dispose();
        }

        private void StoreState(string value)
        {
            _node.SetAttribute(
                Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.State,
                value
            );
        }

        /// <summary>
        /// The existence check runs before DeleteAttribute; the LastState and Description delete
        /// helpers below follow the same pattern.
        /// </summary>
        private void DeleteStateIfExists()
        {
            if (_node.AttributeExists(
                Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.State
            ))
                _node.DeleteAttribute(
                    Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.State
                );
        }

        private void StoreLastState(string value)
        {
            _node.SetAttribute(
                Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.LastState,
                value
            );
        }

        private void DeleteLastStateIfExists()
        {
            if (_node.AttributeExists(
                Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.LastState
            ))
                _node.DeleteAttribute(
                    Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.LastState
                );
        }

        private void StoreDescription(string value)
        {
            if (value != null)
                _node.SetAttribute(
                    Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.Description,
                    value
                );
        }

        private void DeleteDescriptionIfExists()
        {
            if (_node.AttributeExists(
                Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.Description
            ))
                _node.DeleteAttribute(
                    Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.Description
                );
        }

        /// <summary>
        /// Written on every SetStatus, so a later TryGetStatus on the same node finds
        /// StatusDateTime and does not return null.
        /// </summary>
        private void StorePrimaryInfo(DateTime statusTime)
        {
            _node.SetAttribute(
                Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.StatusDateTime,
                TimeUtils.ToIsoFormat(statusTime)
            );
        }

        private void StoreLastDataCollectionTime(DateTime lastDataCollectionTime)
        {
            _node.SetAttribute(
                Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status
                    .LastDataCollectionTime,
                TimeUtils.ToIsoFormat(lastDataCollectionTime)
            );
        }

        /// <summary>
        /// Replaces the stored items wholesale. All existing children are removed first, so items
        /// absent from itemStates disappear. Each item gets a fresh child whose State attribute is
        /// always created and whose LastState attribute is created only when non-empty. Example:
        /// {"a": State "Ok", LastState ""} yields one child "a" carrying only State.
        /// </summary>
        private void StoreItemStatuses(IDictionary<string, ItemState> itemStates)
        {
            using (var itemStatusesRootNode = GetItemStatusesNodeIfExists(true))
            {
                itemStatusesRootNode.RemoveChilds();

                foreach (var status in itemStates)
                {
                    // Each item child is disposed as soon as its attributes are set.
                    using (var node = itemStatusesRootNode.AddChild(status.Key))
                    {
                        StoreItemState(node, status.Value.State);

                        if (!string.IsNullOrEmpty(status.Value.LastState)) // store only if not null / not empty
                            StoreItemLastState(node, status.Value.LastState);
                    }
                }
            }
        }

        /// <summary>
        /// Called only on a child that StoreItemStatuses has just added.
        /// </summary>
        private static void StoreItemState(IACNode node, string value)
        {
            var attr = node.CreateAttribute(
                Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.ItemStatuses.State,
                value
            );
        }

        private static void StoreItemLastState(IACNode node, string value)
        {
            var attr = node.CreateAttribute(
                Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.ItemStatuses
                    .LastState,
                value
            );
        }
    }
}
