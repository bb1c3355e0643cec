namespace Ellavan.Auditing.Services.EllaVanEventLog
{
    /// <summary>
    /// Missing from the tree; written from its callers (CollectorEventLogger,
    /// SystemHealthEventThrottlingNotifier, 108 SystemHealthLogger). The product's event ids are
    /// not known; these numbers only keep the events apart.
    /// </summary>
    public enum SystemHealthLogEvents
    {
        evStartMO = 1,
        evCompleteMOSuccess,
        evCompleteMOWarning,
        evCompleteMOError,
        evGeneralInfo,
        evLocationInfo,
        evGeneralError,
        evLocationError,
        ThrottlingWarning,
        ThrottlingError,
        ErrorMultitenant_CannotLogOn
    }
}
