/*
 * Host item configuration that adds a tenant id, tenant name and configured flag, with value
 * equality over those fields plus the base.
 */
using Ellavan.Spa.Common.Core.Configurations;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Core.Configurations
{
    public class InstanceConfiguration : HostItemConfiguration<HostItemKey>
    {
        /// <summary>For the XML store of the host configuration manager (141), which reads the key back.</summary>
        public InstanceConfiguration()
            : base(new HostItemKey())
        {
        }

        public InstanceConfiguration(HostItemKey key)
            : base(key)
        {
        }

        private bool configured;
        private String tenantId;
        private String tenantName;

        public bool Configured
        {
            get { return configured; }
            set { configured = value; }
        }

        public string TenantId
        {
            get { return tenantId; }
            set { tenantId = value; }
        }

        public string TenantName
        {
            get { return tenantName; }
            set { tenantName = value; }
        }

        public override bool Equals(object obj)
        {
            // True only when obj is an InstanceConfiguration, the base parts match and all three
            // fields match; string == is ordinal and case-sensitive, and two nulls are equal.
            InstanceConfiguration configuration = obj as InstanceConfiguration;
            if (configuration != null && base.Equals(configuration) && Configured == configuration.Configured &&
                TenantId == configuration.TenantId && TenantName == configuration.TenantName)
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Mixes the base hash with each field by multiply-and-add; null strings hash as 0. The
            // fields are settable, so changing one after the object is a dictionary key or in a
            // set changes its hash.
            var hashCode = -1004824879 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + Configured.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TenantId);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TenantName);
            return hashCode;
        }
    }
}
