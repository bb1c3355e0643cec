// Part of ComputerCollectionManagement, missing from the tree and written from its callers (158
// ConfigurationHelper and ComputerSource2, 175 MonitoredComputers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using ComputerCollectionManagement.Interfaces;
using sessioninterfaces.ComputerCollectionTypes;

namespace ComputerCollectionManagement.Interfaces
{
    public enum ComputerSourceType
    {
        ComputerName,
        IPRange,
        ADContainer,
        FilePath
    }

    /// <summary>One discovered computer.</summary>
    public interface IComputerItem
    {
        string Name { get; }
    }

    /// <summary>A configured source; enumerating it discovers its computers.</summary>
    public interface IComputerSource : IEnumerable<IComputerItem>
    {
        DiscoverySharedObject DiscoveryObject { get; }

        ComputerSourceType Type { get; }
    }
}

namespace ComputerCollectionManagement
{
    class ComputerItem : IComputerItem
    {
        public ComputerItem(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    class ComputerSource : IComputerSource
    {
        public ComputerSource(DiscoverySharedObject discoveryObject)
        {
            DiscoveryObject = discoveryObject;
            var source = discoveryObject.Source;
            Type = source is IPRangeSource ? ComputerSourceType.IPRange
                : source is ADContainerSource ? ComputerSourceType.ADContainer
                : source is FilePathSource ? ComputerSourceType.FilePath
                : ComputerSourceType.ComputerName;
        }

        public DiscoverySharedObject DiscoveryObject { get; }

        public ComputerSourceType Type { get; }

        public IEnumerator<IComputerItem> GetEnumerator() => GetNames().Select(x => (IComputerItem)new ComputerItem(x)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        IEnumerable<string> GetNames()
        {
            switch (DiscoveryObject.Source)
            {
                case IPRangeSource range:
                    return range.IncludeRange.GetAddresses()
                        .Where(x => range.ExcludeRanges == null || !range.ExcludeRanges.Any(r => r.Contains(x)))
                        .Select(x => x.ToString());
                case FilePathSource file:
                    return File.ReadAllLines(file.Path).Select(x => x.Trim()).Where(x => x.Length > 0);
                case ADContainerSource container:
                    return GetContainerComputers(container);
                case NameSource name:
                    return new[] { name.Name };
                default:
                    throw new NotSupportedException(DiscoveryObject.ToString());
            }
        }

        /// <summary>The dNSHostName of each computer object under the container (an LDAP query to the domain).</summary>
        static IEnumerable<string> GetContainerComputers(ADContainerSource container)
        {
            var dn = string.Join(",", container.CanonicalName.Split('/').Skip(1).Reverse().Select(x => "CN=" + x)
                .Concat(container.CanonicalName.Split('/')[0].Split('.').Select(x => "DC=" + x)));
            using (var searcher = new DirectorySearcher(new DirectoryEntry("LDAP://" + dn), "(objectCategory=computer)", new[] { "dNSHostName" }))
            {
                searcher.PageSize = container.PageSize;
                searcher.Asynchronous = container.Asynchronous;
                searcher.ServerTimeLimit = container.Timeout;
                using (var results = searcher.FindAll())
                    foreach (SearchResult result in results)
                        if (result.Properties["dNSHostName"].Count > 0)
                            yield return (string)result.Properties["dNSHostName"][0];
            }
        }
    }

    /// <summary>The sources of a list of shared objects, one per object, in order.</summary>
    public class ComputerCollectionEnumerator : IEnumerable<IComputerSource>
    {
        readonly IEnumerable<DiscoverySharedObject> sharedObjects;

        public ComputerCollectionEnumerator(IEnumerable<DiscoverySharedObject> sharedObjects)
        {
            this.sharedObjects = sharedObjects;
        }

        public IEnumerator<IComputerSource> GetEnumerator() =>
            sharedObjects.Select(x => (IComputerSource)new ComputerSource(x)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
