/*
 * Policy setting values, with NotDefined kept apart from NoAuditing.
 */
namespace Ellavan.ADA.Common.Audit
{
    public enum PolicySettingValues
    {
        NotDefined,
        NoAuditing,
        Success,
        Failure,
        SuccessFailure
    }
}
