// Names of the domain controller policy's security template (GptTmpl.inf) that AuditPolicyTuner reads and
// writes through PolicyDCTemplateFile: the audit section and its keys, the user-rights section and its
// key, and the audit values. These are the Windows security-template names the keys stand for.
namespace Ellavan.ADA.Common.Audit
{
    public static class MsaudpolApplier
    {
        public const string SectionRegistryValuesSign = "Event Audit";
        public const string AuditPolicyChangeAuditDsAccessPath = "AuditDSAccess";
        public const string AuditPolicyChangeAuditManageAccountsPath = "AuditAccountManage";
        public const string UserRightsSign = "Privilege Rights";
        public const string ManageAuditingAndSecurityLogPath = "SeSecurityPrivilege";
        /// <summary>Marks a SID in a user-rights list ("*S-1-5-32-544").</summary>
        public const string SID = "*";
    }

    public static class DomainControllerPolicyXmlFile
    {
        public const string DenyAll = "0";
        public const string AllowSuccess = "1";
        public const string AllowFailure = "2";
        public const string AllowSucessFailure = "3";
    }
}
