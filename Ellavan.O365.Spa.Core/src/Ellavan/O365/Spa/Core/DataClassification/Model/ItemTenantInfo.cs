/*
 * Holds two small model types: ItemTenantInfo, an immutable host-name and domain pair compared by
 * value, and IxdevoVersionRange, an XML-serializable min/max version bound. IxdevoVersionRange
 * exposes each bound twice, as a Version for code and as a string element for XmlSerializer, with
 * the string properties converting to and from the Version fields.
 */
using System;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Core.DataClassification.Model
{
    public class ItemTenantInfo : IEquatable<ItemTenantInfo>
    {
        private readonly string hostName;
        private readonly string domain;

        public ItemTenantInfo(string hostName, string domain)
        {
            // Both values are required; null or empty throws at construction, so a created
            // instance always has both set.
            this.hostName = Throw.IfNullOrEmptyElseReturn(hostName, nameof(hostName));
            this.domain = Throw.IfNullOrEmptyElseReturn(domain, nameof(domain));
        }

        public string HostName => hostName;
        public string Domain => domain;

        public override bool Equals(object obj)
        {
            return Equals(obj as ItemTenantInfo);
        }

        public override int GetHashCode()
        {
            // Combines both fields with the usual multiply-by-397 XOR so instances equal under
            // Equals hash alike.
            return ((HostName != null ? HostName.GetHashCode() : 0) * 397) ^ (Domain != null ? Domain.GetHashCode() : 0);
        }

        public bool Equals(ItemTenantInfo other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Comparison is ordinal and case-sensitive, so 'Contoso' and 'contoso' as host names
            // make different instances.
            return string.Equals(HostName, other.HostName) && string.Equals(Domain, other.Domain);
        }
    }

    public class IxdevoVersionRange
    {
        private Version _minVersion;
        private Version _maxVersion;

        /// <summary> Version that IXDEVO must not be older than to be accepted </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Version MinVersion
        {
            get => _minVersion;
            set => _minVersion = value;
        }

        /// <summary> Version that IXDEVO must not be newer than to be accepted </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Version MaxVersion
        {
            get => _maxVersion;
            set => _maxVersion = value;
        }

        [System.Xml.Serialization.XmlElement("MinVersion")]
        public string MinVersionString
        {
            get
            {
                // An unset bound serializes as an empty element rather than being left out.
                if (MinVersion != null)
                    return MinVersion.ToString();

                return string.Empty;
            }
            set
            {
                // Null or empty input leaves the current bound unchanged, so an empty element
                // reads back as no bound; a malformed string makes the Version constructor throw.
                if (string.IsNullOrEmpty(value))
                    return;

                MinVersion = new Version(value);
            }
        }

        [System.Xml.Serialization.XmlElement("MaxVersion")]
        public string MaxVersionString
        {
            get
            {
                if (MaxVersion != null)
                    return MaxVersion.ToString();

                return string.Empty;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;

                MaxVersion = new Version(value);
            }
        }
    }
}
