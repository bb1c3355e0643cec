/*
 * Builds a group membership record from group name, SID and scan time.
 */
using System;

namespace Ellavan.ADA.AicIntegration
{
    internal interface IAicSnaphotMemberReader
    {
        AicGroupMembershipData ConvertTo(string groupName, string groupSid, DateTime scanTime);
    }
}
