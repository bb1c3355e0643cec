/*
 * Pairs a host name and a scan time with a sequence of group membership entries. The properties
 * are plain read/write wrappers with no validation.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.AicIntegration
{
    internal class AicGroupMembershipData
    {
        /// <summary>
        /// Equals DateTime.MinValue when it is never set.
        /// </summary>
        DateTime scanTime;
        string hostName;
        /// <summary>
        /// Held as an IEnumerable, so it may be a lazy sequence that is re-evaluated on each
        /// enumeration; it is null until assigned.
        /// </summary>
        IEnumerable<AicGroupMembership> aicGroupMembership;
        public DateTime ScanTime
        {
            get
            {
                return this.scanTime;
            }
            set
            {
                this.scanTime = value;
            }
        }
        public string HostName
        {
            get
            {
                return this.hostName;
            }
            set
            {
                this.hostName = value;
            }
        }
        public IEnumerable<AicGroupMembership> AicGroupMembership
        {
            get
            {
                return this.aicGroupMembership;
            }
            set
            {
                this.aicGroupMembership = value;
            }
        }
    }
}
