/*
 * Decides for each Exchange event whether it passes, based on the origin reported by
 * ExchangeEventOriginDeterminer.
 */
using System;
using Ellavan.O365.AzureAd.ManagementApi.Converter;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class NonOwnerMaapiNombaFilter : IAuditLogEventFilter<MaapiExchangeEvent>
    {
        private readonly ExchangeEventOriginDeterminer _exchangeEventOriginDeterminer;
        public NonOwnerMaapiNombaFilter()
        {
            _exchangeEventOriginDeterminer = new ExchangeEventOriginDeterminer();
        }
        public bool Filter(MaapiExchangeEvent auditLogEvent)
        {
            // Returns false only for Nomba-origin events that have LogonType "Owner" or
            // OperationResult "True", compared case-insensitively. For example, Nomba with
            // LogonType "owner" gives false, while Nomba with "Delegate" and "False" gives true.
            if (_exchangeEventOriginDeterminer.DetermineExchangeEventTypeOrigin(auditLogEvent) == ExchangeEventOrigin.Nomba
                && (string.Equals(auditLogEvent.LogonType, "Owner", StringComparison.OrdinalIgnoreCase)
                || string.Equals(auditLogEvent.OperationResult, "True", StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            return true;
        }
    }
}
