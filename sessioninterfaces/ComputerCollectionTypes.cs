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

        public override string ToString() => Name;
    }

    public static class PlatformCollection
    {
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
        All = 0,
        Servers = 1,
        Workstations = 2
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
