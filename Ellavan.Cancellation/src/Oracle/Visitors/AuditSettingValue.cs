// Lost class of Ellavan.Cancellation, written from the two settings visitors: whether an audit option is
// audited on success and on failure. UnifiedAuditSettingsVisitor builds it from the enabled-option text
// of its queries (see Queries): BY ACCESS, WHENEVER SUCCESSFUL, WHENEVER NOT SUCCESSFUL.
namespace Ellavan.Cancellation.Oracle.Visitors
{
    internal class AuditSettingValue
    {
        internal AuditSettingValue()
        {
        }

        internal AuditSettingValue(string value, bool is_default = false)
        {
            Value = value;
            IsDefault = is_default;
            Success = value != "WHENEVER NOT SUCCESSFUL";
            Failure = value != "WHENEVER SUCCESSFUL";
        }

        internal string Value { get; }

        internal bool IsDefault { get; }

        internal bool Success { get; set; }

        internal bool Failure { get; set; }

        internal bool SuccessEnabled => Success;

        internal bool FailureEnabled => Failure;
    }
}
