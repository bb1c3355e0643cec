using System;
using System.Collections.Generic;
using System.Linq;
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
   public class ConfigurationRootNode : IConfigurationRootNode
   {
      /// <summary>
      /// Paths are built once per type and shared by every instance, so each lookup below reuses
      /// the same absolute path under the root name.
      /// </summary>
      private static readonly string CommonSettingsPath = NodeExtensions.BuildPath(Interfaces.Nodes.Root.Name, CommonSettings.Name);
      private static readonly string UsageStatisticsSettingsPath = NodeExtensions.BuildPath(Interfaces.Nodes.Root.Name, UsageStatisticsSettings.Name);
      private static readonly string ManagedObjectsPath = NodeExtensions.BuildPath(Interfaces.Nodes.Root.Name, ManagedObjects.Name);
      private static readonly string MetaInformationCollectorsPath = NodeExtensions.BuildPath(Interfaces.Nodes.Root.Name, MetaInformation.Name, MetaInformation.Collectors.Name);

      private readonly IConfigServer _configServer;

      public ConfigurationRootNode(IConfigServer configServer)
      {
         if (configServer == null)
            throw new ArgumentNullException(nameof(configServer));

         _configServer = configServer;
      }

      /// <inheritdoc />
      public IACNode GetCommonSettingsNode()
      {
         // Each call asks the configuration server again; nothing is cached here, so two calls can
         // return different nodes.
         return _configServer.RetrieveByPath(CommonSettingsPath);
      }

      /// <inheritdoc />
      public IACNode GetCollectorsMetaInformationNode()
      {
         return _configServer.RetrieveByPath(MetaInformationCollectorsPath);
      }

      /// <inheritdoc />
      public IACNode GetManagedObjectNode(string managedObjectId)
      {
         string managedObjectPath = NodeExtensions.BuildPath(ManagedObjectsPath, managedObjectId);
         return _configServer.RetrieveByPath(managedObjectPath);
      }

      /// <inheritdoc />
      public IACNode GetManagedObjectRootNode()
      {
         return _configServer.RetrieveByPath(ManagedObjectsPath);
      }

      /// <inheritdoc />
      public IACNode GetCommonCollectorSettingsNode()
      {
         // Collector settings are optional: these lookups use the if-exists form, while the other
         // lookups call RetrieveByPath directly.
         return _configServer.RetrieveByPathIfExists(CollectorsSettings.SpaCollectorSettingsNode.Path);
      }

      /// <inheritdoc />
      public IACNode GetCollectorSettingsNode(string collectorId)
      {
         string collectorPath = NodeExtensions.BuildPath(CollectorsSettings.Path, collectorId);
         return _configServer.RetrieveByPathIfExists(collectorPath);
      }

      /// <inheritdoc />
      public IACNode GetUsageStatisticsSettingsNode()
      {
         return _configServer.RetrieveByPath(UsageStatisticsSettingsPath);
      }

      /// <inheritdoc />
      public ICollection<IACNode> GetManagedObjectNodes()
      {
         // The parent node only lives for the copy; the returned items are shallow copies, so they
         // stay usable after it is disposed.
         using (IACNode node = _configServer.RetrieveByPath(ManagedObjectsPath))
         {
            return GetManagedObjectNodeCollection(node);
         }
      }

      /// <summary>
      /// The server is supplied by the caller and no node is held between calls, so there is
      /// nothing to release here.
      /// </summary>
      public void Dispose() { }

      /// <summary>
      /// Returns only children whose node type is the managed object item type, each as a shallow
      /// copy the caller must dispose. An empty parent yields an empty list.
      /// </summary>
      public static ICollection<IACNode> GetManagedObjectNodeCollection(IACNode managedObjectsNode)
      {
         var result = new List<IACNode>();
         var childrenDict = managedObjectsNode.GetChildrenDict();
         try
         {
            // Copies are taken before the finally block disposes the dictionary children, so no
            // returned item refers to a disposed node.
            result.Assign(childrenDict.Values
                                      .Where(x => x.NodeType == Interfaces.Nodes.ManagedObjects.Item.NodeType)
                                      .Select(x => x.ShallowCopy()).ToList());
            return result;
         }
         catch
         {
            // On failure the copies already made are disposed before rethrowing, so a partial list
            // never leaks.
            result.Dispose(false);
            throw;
         }
         finally
         {
            // Runs on both success and failure: the child nodes from GetChildrenDict are released
            // here.
            childrenDict.Values.Dispose(false);
         }
      }

      /// <inheritdoc />
      public IACNode GetCollectorMetaInformationNode(string collectorId)
      {
         string path = NodeExtensions.BuildPath(MetaInformationCollectorsPath, collectorId);
         return _configServer.RetrieveByPath(path);
      }

      /// <inheritdoc />
      public IACNode GetCollectorMetaInformationNode()
      {
         // The no-argument form looks up the meta information of the collector named by
         // SpaCollectorMetaInformationNode.
         return GetCollectorMetaInformationNode(SpaCollectorMetaInformationNode.Name);
      }

   }
}
