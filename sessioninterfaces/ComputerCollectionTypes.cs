// Part of sessioninterfaces, missing from the tree and written from its callers (158
// ConfigurationHelper, 175 MonitoredComputers): the sources that a list of computers is
// discovered from, as they are stored under a managed object.
using System;
using System.Collections.Generic;
using System.Net;

namespace sessioninterfaces.ComputerCollectionTypes
{
    /// <summary>A platform that computers are discovered on.</summary>
    public class Platform
    {
        public Platform(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>A platform the user added (089, 139 offer those first); the known ones are fixed.</summary>
        public bool Editable { get; set; }

        /// <summary>Its computers send syslog messages, which the syslog service receives (089).</summary>
        public bool IsSyslog { get; set; }

        /// <summary>The platform's place in PlatformCollection.DefaulCollection (4: Windows); -1 for another (004 EventManager).</summary>
        public int ID
        {
            get
            {
                for (int i = 0; i < PlatformCollection.DefaulCollection.Count; i++)
                    if (PlatformCollection.DefaulCollection[i].Name == Name) return i;
                return -1;
            }
        }

        public override string ToString() => Name;
    }

    // Not static: 089 and 139 load the collection as a list (Load).
    public class PlatformCollection : List<Platform>
    {
        /// <summary>
        /// The known platforms (DefaulCollection's first, at their places), then the syslog ones up to index
        /// 11 (089 reads 1 to 4 and 11).
        /// </summary>
        public static PlatformCollection Load()
        {
            PlatformCollection collection = new PlatformCollection();
            collection.AddRange(DefaulCollection);
            foreach (string name in new[] { "Linux", "Unix", "Mac OS", "VMware ESX", "Cisco", "Network device", "Syslog" })
                collection.Add(new Platform(name) { IsSyslog = true });
            return collection;
        }

        /// <summary>The known platforms; UAVR's computers are the Windows ones (index 4).</summary>
        public static readonly IList<Platform> DefaulCollection = new List<Platform>
        {
            new Platform("Active Directory"), new Platform("Exchange"), new Platform("Group Policy"),
            new Platform("SQL Server"), new Platform("Windows")
        }.AsReadOnly();
    }

    /// <summary>Where computers come from.</summary>
    public abstract class SharedObjectSource
    {
        /// <summary>The kind of source, as the windows name it (004 EventManager).</summary>
        public virtual string SourceTypeName => GetType().Name;

        /// <summary>Whether the source is complete; message tells what is wrong when not (004 EventManager).</summary>
        public virtual bool Validate(out string message)
        {
            message = string.Empty;
            if (string.IsNullOrWhiteSpace(ToString()))
            {
                message = "The " + SourceTypeName + " is empty.";
                return false;
            }
            return true;
        }
    }

    /// <summary>A source of a whole Active Directory domain, of an older version: it gives no computers (004 EventManager).</summary>
    public class ADSource : SharedObjectSource
    {
        public string Domain { get; set; }

        public override string ToString() => Domain;
    }

    /// <summary>One computer given by name.</summary>
    public class NameSource : SharedObjectSource
    {
        public NameSource(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public class ComputerNameSource : NameSource
    {
        public ComputerNameSource(string name) : base(name)
        {
        }
    }

    /// <summary>Computers listed one per line in a file.</summary>
    public class FilePathSource : SharedObjectSource
    {
        public string Path { get; set; }

        public override string ToString() => Path;
    }

    public enum ComputerType
    {
        Servers = 1,
        Workstations = 2,
        // The kinds the Event Log Manager's container source (004) combines as flags; None is none checked.
        None = 0,
        Member = 4,
        DomainControllers = 8,
        All = 16
    }

    /// <summary>Whether a combination of computer kinds holds a kind (004 EventManager).</summary>
    public static class ComputerTypeHelper
    {
        public static bool IsSet(ComputerType value, ComputerType flag) => flag == ComputerType.None ? value == ComputerType.None : (value & flag) == flag;
    }

    /// <summary>The computers of an Active Directory container.</summary>
    public class ADContainerSource : SharedObjectSource
    {
        public string CanonicalName { get; set; }
        public bool Asynchronous { get; set; }
        public int PageSize { get; set; }
        public TimeSpan Timeout { get; set; }
        public List<string> ExcludeContainers { get; set; }
        public ComputerType ComputerType { get; set; }

        public override string ToString() => CanonicalName;

        public override string SourceTypeName => "Active Directory container";

        /// <summary>"dc.com/OU/Name" as the distinguished name "OU=Name,OU=OU,DC=dc,DC=com" (004 EventManager).</summary>
        public static string GetDistinguishedName(string canonicalName)
        {
            var parts = (canonicalName ?? string.Empty).Trim('/').Split('/');
            var rdns = new List<string>();
            for (int i = parts.Length - 1; i > 0; i--) rdns.Add("OU=" + parts[i]);
            foreach (var dc in parts[0].Split('.')) rdns.Add("DC=" + dc);
            return string.Join(",", rdns);
        }

        /// <summary>The LDAP path of a distinguished name (004 EventManager).</summary>
        public static string GetLdapDistinguishedName(string distinguishedName) => "LDAP://" + distinguishedName;

        /// <summary>The host names of the container's computers (less the excluded containers), read from the directory (004 EventManager).</summary>
        public List<string> GetComputers()
        {
            var result = new List<string>();
            using (var root = new System.DirectoryServices.DirectoryEntry(GetLdapDistinguishedName(GetDistinguishedName(CanonicalName))))
            using (var searcher = new System.DirectoryServices.DirectorySearcher(root, "(objectCategory=computer)", new[] { "dNSHostName", "name", "distinguishedName" }))
            {
                foreach (System.DirectoryServices.SearchResult item in searcher.FindAll())
                {
                    var dn = item.Properties["distinguishedName"].Count > 0 ? (string)item.Properties["distinguishedName"][0] : string.Empty;
                    if (ExcludeContainers != null && ExcludeContainers.Exists(c => dn.EndsWith(GetDistinguishedName(c), StringComparison.OrdinalIgnoreCase)))
                        continue;
                    var name = item.Properties["dNSHostName"].Count > 0 ? item.Properties["dNSHostName"][0] : item.Properties["name"][0];
                    result.Add(name.ToString());
                }
            }
            return result;
        }
    }

    public class IP
    {
        public IP(IPAddress address)
        {
            Address = address;
        }

        public IPAddress Address { get; }

        public override string ToString() => Address.ToString();
    }

    public class IPRange
    {
        public IP StartIP { get; set; }
        public IP EndIP { get; set; }

        /// <summary>Whether the address lies between StartIP and EndIP, both included (IPv4).</summary>
        public bool Contains(IPAddress address)
        {
            var value = ToUInt32(address);
            return value >= ToUInt32(StartIP.Address) && value <= ToUInt32(EndIP.Address);
        }

        /// <summary>Each IPv4 address from StartIP to EndIP.</summary>
        public IEnumerable<IPAddress> GetAddresses()
        {
            for (ulong value = ToUInt32(StartIP.Address); value <= ToUInt32(EndIP.Address); value++)
                yield return FromUInt32((uint)value);
        }

        public override string ToString() => StartIP + "-" + EndIP;

        static uint ToUInt32(IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            return (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
        }

        static IPAddress FromUInt32(uint value) =>
            new IPAddress(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
    }

    /// <summary>The computers of an IP range, less the excluded ranges.</summary>
    public class IPRangeSource : SharedObjectSource
    {
        public IPRange IncludeRange { get; set; }
        public List<IPRange> ExcludeRanges { get; set; }

        /// <summary>The addresses of the include range that no exclude range holds (004 EventManager).</summary>
        public static IEnumerable<IPAddress> GetAllAddresses(IPRangeSource source)
        {
            foreach (var address in source.IncludeRange.GetAddresses())
                if (source.ExcludeRanges == null || !source.ExcludeRanges.Exists(r => r.Contains(address)))
                    yield return address;
        }

        public override string ToString() => IncludeRange.ToString();
    }

    /// <summary>A source of computers on a platform, as configured under a managed object.</summary>
    public class DiscoverySharedObject
    {
        public DiscoverySharedObject(Platform platform, SharedObjectSource source)
        {
            Platform = platform;
            Source = source;
        }

        public Platform Platform { get; }

        public SharedObjectSource Source { get; }

        public override string ToString() => Source.ToString();
    }
}

namespace sessioninterfaces.ComputerCollectionTypes
{
    // The kinds of source the Windows Server provider (139) offers besides the ones above; the
    // provider names only their types. Each is given by its Active Directory name.

    /// <summary>The computers of an Active Directory site.</summary>
    public class ADSiteSource : SharedObjectSource
    {
        public string Site { get; set; }

        public override string ToString() => Site;
    }

    /// <summary>The computers of an Active Directory domain.</summary>
    public class ADDomainSource : SharedObjectSource
    {
        public string Domain { get; set; }

        public override string ToString() => Domain;
    }

    /// <summary>The computers of an organizational unit.</summary>
    public class OUSource : SharedObjectSource
    {
        public string OrganizationalUnit { get; set; }

        public override string ToString() => OrganizationalUnit;
    }
}
