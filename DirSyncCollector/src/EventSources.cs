// Written from its only caller (ExecutionManagerFactory in Program.cs): the ids the collector is started with
// for each audited system. The container workflows it creates run under the audited-system ids of 006 and
// 017, and start this exe per scope item with those ids, so the registration ids are those ids.
using System;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.GroupPolicy;

internal static class EventSources
{
    public static readonly Guid ActiveDirectoryRegistrationId = ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid;

    public static readonly Guid GroupPolicyRegistrationId = GroupPolicySettings.GroupPolicyAuditedSystemGuid;
}
