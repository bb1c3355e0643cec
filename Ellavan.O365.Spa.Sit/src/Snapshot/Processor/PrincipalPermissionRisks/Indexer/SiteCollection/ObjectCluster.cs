/*
 * Groups object ids by kind into one cluster that may carry a root id, the id of the latest object
 * added that has unique permissions. Objects enter one at a time through AddObject, or in bulk
 * from another cluster through AddCluster. IsInThisSubtree then answers membership over the root
 * and all five sets. The class also acts as an equality comparer for its own type.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.SiteCollection
{
    internal class ObjectCluster : EqualityComparer<ObjectCluster>
    {
        private int _rootId;

        public ObjectCluster()
        {
            // A new cluster starts with root id -1, the value HasRoot treats as having no root.
            SetRoot(-1);

            Files = new HashSet<int>();
            Folders = new HashSet<int>();
            ListItems = new HashSet<int>();
            Lists = new HashSet<int>();
            Sites = new HashSet<int>();
        }

        public int RootId { get => _rootId; }

        private void SetRoot(int rootId)
            => _rootId = rootId;

        public HashSet<int> Files { get; }

        public HashSet<int> Folders { get; }

        public HashSet<int> ListItems { get; }

        public HashSet<int> Lists { get; }

        public HashSet<int> Sites { get; }

        public bool HasRoot { get => RootId != -1; }

        public void AddObject(SpoObject spoObject)
        {
            // Only the set that matches the object's type receives the id. A FakeObject is
            // accepted but lands in no set, and any other type throws before the root can change.
            switch (spoObject.Type)
            {
                case SpoObjectType.ListItem:
                    ListItems.Add(spoObject.Id);
                    break;

                case SpoObjectType.ListItemFile:
                    Files.Add(spoObject.Id);
                    break;

                case SpoObjectType.ListItemFolder:
                    Folders.Add(spoObject.Id);
                    break;

                case SpoObjectType.List:
                    Lists.Add(spoObject.Id);
                    break;

                case SpoObjectType.Site:
                    Sites.Add(spoObject.Id);
                    break;

                case SpoObjectType.FakeObject:
                    break;

                default:
                    throw new ArgumentException($"Cannot process {spoObject.Type}.", nameof(spoObject));
            }

            // The root follows the most recent object with unique permissions, so after two such
            // objects the later id is the root, whatever its type.
            if (spoObject.HasUniquePermissions)
                SetRoot(spoObject.Id);
        }

        /// <summary>
        /// Merges the other cluster's five sets into this one; RootId is left as it was.
        /// </summary>
        public void AddCluster(ObjectCluster cluster)
        {
            ListItems.UnionWith(cluster.ListItems);
            Files.UnionWith(cluster.Files);
            Folders.UnionWith(cluster.Folders);
            Lists.UnionWith(cluster.Lists);
            Sites.UnionWith(cluster.Sites);
        }

        /// <summary>
        /// Ids of every kind are looked up in one space, so a match does not tell which kind of
        /// object the id belongs to.
        /// </summary>
        public bool IsInThisSubtree(int id)
        {
            // Every member set is checked here.
            return id == RootId ||
                   Files.Contains(id) ||
                   Folders.Contains(id) ||
                   Lists.Contains(id) ||
                   Sites.Contains(id) ||
                   ListItems.Contains(id);
        }

        public override bool Equals(ObjectCluster x, ObjectCluster y)
        {
            if (x == null)
                return false;

            if (y == null)
                return false;

            if (ReferenceEquals(x, y))
                return true;

            // After the null and same-instance shortcuts, clusters match when their root ids agree
            // and each of the five set pairs passes the static object.Equals.
            return x.RootId == y.RootId &&
                   Equals(x.Files, y.Files) &&
                   Equals(x.Folders, y.Folders) &&
                   Equals(x.ListItems, y.ListItems) &&
                   Equals(x.Lists, y.Lists) &&
                   Equals(x.Sites, y.Sites);
        }

        public override int GetHashCode(ObjectCluster obj)
        {
            if (obj == null)
                return 0;

            // The hash starts from the root id times 397, so root 4 gives 1588. Each set's hash is
            // then folded in by multiplying by 397 and XOR-ing, with 0 for a null set.
            var result = obj.RootId * 397;
            result ^= Files?.GetHashCode() ?? 0;
            result = (result * 397) ^ (Folders != null ? Folders.GetHashCode() : 0);
            result = (result * 397) ^ (ListItems != null ? ListItems.GetHashCode() : 0);
            result = (result * 397) ^ (Lists != null ? Lists.GetHashCode() : 0);
            result = (result * 397) ^ (Sites != null ? Sites.GetHashCode() : 0);

            return result;
        }
    }
}
