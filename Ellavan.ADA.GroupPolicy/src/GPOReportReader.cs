/*
 * Contracts for reading group policy backups and the changes between them. IGpReportReader lists
 * the backed-up policies under a snapshot path and fills a GPChangeElem in one of three ways: from
 * an old and a new backup, from one backup plus a change type, or from old and new byte arrays,
 * the same type that SaveToStream returns for a policy under a string predicate. GPOReportPart
 * names which part of a report to take, and GpPermissionAccess lists named access levels.
 * IGpSecurityDescriptorReader reads an AD change detail and exposes its old and new access control
 * entries.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.GroupPolicyReportingLibrary;
using Ellavan.ADA.GroupPolicyReportingLibrary.Exceptions;
using Ellavan.ADA.GroupPolicyReportingLibrary.Reporting.Builder.Common;
using Ellavan.ADA.GroupPolicyReportingLibrary.Reporting.HtmlToChanges;
using Ellavan.ADA.GroupPolicyReportingLibrary.Reporting.Reader;
using Ellavan.ADA.GroupPolicyReportingLibrary.Reporting.Reader.Common;
using Ellavan.Common.Reporting;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using HtmlAgilityPack;
using Ellavan.ADA.GroupPolicyReportingLibrary.SDDL;

namespace Ellavan.ADA.GroupPolicy
{
    public enum GPOReportPart
    {
        All,
        Policies,
        Preferences,
        // No filter: ParseGPO returns the whole report.
        None
    }

    public interface IGpReportReader
    {
        IEnumerable<BACKUPEDGPO> Read(string snapshotPath);
        void ReadChanges(GPChangeElem elem, BACKUPEDGPO oldPolicy, BACKUPEDGPO newPolicy);
        void ReadChanges(GPChangeElem elem, BACKUPEDGPO oldPolicy, ChangeType type);
        byte[] SaveToStream(GPChangeElem elem, BACKUPEDGPO policy, Func<string, bool> conditionFunc);
        void ReadChanges(GPChangeElem elem, byte[] oldPolicy, byte[] newPolicy);
    }

    enum GpPermissionAccess
    {
        Read,
        ReadApplyGroupPolicy,
        EditDeleteModify,
        EditDeleteModifyApplyGroupPolicy,
        EditDeleteModifySecurity,
        Custom
    }

    interface IGpSecurityDescriptorReader
    {
        void Read(ADChangeDetails details);
        IEnumerable<GpAceAccess> NewAcl { get; }
        IEnumerable<GpAceAccess> OldAcl { get; }
    }
}
