using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes;
using static Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
   /// <summary>
   ///  Represents Spa common configuration tree.
   /// </summary>
   /// <remarks>
   /// <para>
   /// Each collector has own configuration tree with root node
   /// — <see cref="IConfigurationRootNode"/> —
   /// which provides convenient access to child nodes.
   ///
   /// It may seem that each collector should retrieve only subtree of own trees.
   /// This is not true, because some collectors should access configuration tree
   /// of other collectors.
   /// </para>
   /// <para>
   /// The main path of configuration <c>config/</c>,
   /// its children (i.e. or child tree) are called <c>Common</c>, 
   /// because this configuration settings are common for all collectors.
   /// </para>
   /// </remarks>
   public sealed class ConfigurationRootNode2 : IConfigurationRootNode
   {
      /// <summary>
      /// Every lookup reads children of this node directly instead of querying a configuration
      /// server.
      /// </summary>
      private readonly IACNode _node;
      /// <summary>
      /// When true, Dispose also disposes the source node; otherwise the caller keeps ownership and
      /// must release it itself.
      /// </summary>
      private readonly bool _ownsNode;

      public ConfigurationRootNode2(IACNode source, bool ownsNode)
      {
         if (source == null)
            throw new ArgumentNullException(nameof(source));

         _node = source;
         _ownsNode = ownsNode;
      }

      /// <inheritdoc />
      public IACNode GetCommonSettingsNode()
      {
         return _node.GetChildByName(CommonSettings.Name);
      }

      /// <inheritdoc />
      public IACNode GetManagedObjectNode(string managedObjectId)
      {
         return NodeExtensions.GetChildByName(_node, Interfaces.Nodes.ManagedObjects.Name, new List<string> { managedObjectId }, false);
      }

      /// <inheritdoc />
      public IACNode GetManagedObjectRootNode()
      {
         return _node.GetChildByName(Interfaces.Nodes.ManagedObjects.Name);
      }

      /// <inheritdoc />
      public IACNode GetCommonCollectorSettingsNode()
      {
         // Missing settings give null rather than an exception, because CheckChildByName is used
         // at each level; the other getters use GetChildByName.
         var node = _node.CheckChildByName(CollectorsSettings.Name);

         if (node == null)
            return null;

         return node.CheckChildByName(CollectorsSettings.SpaCollectorSettingsNode.Name);
      }

      /// <inheritdoc />
      public IACNode GetCollectorSettingsNode(string collectorId)
      {
         var node = _node.CheckChildByName(CollectorsSettings.Name);

         if (node == null)
            return null;

         return node.CheckChildByName(collectorId);
      }

      /// <inheritdoc />
      public IACNode GetUsageStatisticsSettingsNode()
      {
         return _node.CheckChildByName(UsageStatisticsSettings.Name);
      }

      /// <inheritdoc />
      public System.Collections.Generic.ICollection<IACNode> GetManagedObjectNodes()
      {
         // GetManagedObjectNodeCollection returns shallow copies, so disposing the intermediate
         // node here leaves the result intact.
         using (IACNode node = _node.GetChildByName(Interfaces.Nodes.ManagedObjects.Name))
         {
            return ConfigurationRootNode.GetManagedObjectNodeCollection(node);
         }
      }

      /// <inheritdoc />
      public IACNode GetCollectorsMetaInformationNode()
      {
         return NodeExtensions.GetChildByName(_node, MetaInformation.Name, new List<string> { MetaInformation.Collectors.Name }, false);
      }

      /// <inheritdoc />
      public void Dispose()
      {
         // Only the owning wrapper releases the node, so one tree can be shared by several
         // non-owning wrappers.
         if (_ownsNode)
            _node.Dispose();
      }

      /// <inheritdoc />
      public IACNode GetCollectorMetaInformationNode(string collectorId)
      {
         // Each of the three levels may be absent; any missing level gives null instead of
         // throwing.
         var node = _node.CheckChildByName(MetaInformation.Name);
         if (node == null)
            return null;

         var collectors = node.CheckChildByName(MetaInformation.Collectors.Name);
         if (collectors == null)
            return null;

         return collectors.CheckChildByName(collectorId);
      }

      /// <inheritdoc />
      public IACNode GetCollectorMetaInformationNode()
      {
         return GetCollectorMetaInformationNode(SpaCollectorMetaInformationNode.Name);
      }

   }
}
