/*
 * Audit policy setting: none, success, failure, or both.
 */
namespace Ellavan.ADA.Common.Audit
{
    public enum AuditPolicyValue
    {
        None,
        Success,
        Failure,
        SuccessAndFailure
    }
}
