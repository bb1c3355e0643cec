/*
 * Turns Maapi Exchange events into AdminAuditLogEvent records, keeping only those that
 * ExchangeEventOriginDeterminer classifies as ExchangeOnline. The single-event Convert returns
 * null for any other origin. The collection overload uses it and drops those nulls, so its result
 * can be shorter than its input.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.AzureAd.ManagementApi.Converter;
using AdminAuditLog = Ellavan.ADA.ExchangeServer.AdminAuditLog;

namespace Ellavan.O365.ExchangeOnline.AdminAuditLogProvider.Converters
{
    public class MaapiToAuditLogEventConverter
    {
        private readonly ExchangeEventOriginDeterminer _originDeterminer;

        public MaapiToAuditLogEventConverter()
        {
            _originDeterminer = new ExchangeEventOriginDeterminer();
        }

        public Ellavan.ADA.ExchangeServer.AdminAuditLog.AdminAuditLogEvent Convert(Ellavan.O365.AzureAd.ManagementApi.MaapiExchangeEvent exchangeEvent)
        {
            if (_originDeterminer.DetermineExchangeEventTypeOrigin(exchangeEvent) != ExchangeEventOrigin.ExchangeOnline)
                return null;
            // Null strings become empty strings. RunDateUTC is the UTC time in the sortable "s"
            // pattern (date, "T", then hours, minutes and seconds, with no offset), and Succeeded
            // is the ResultStatus text.
            var _event = new Ellavan.ADA.ExchangeServer.AdminAuditLog.AdminAuditLogEvent
            {
                OriginatingServer = exchangeEvent.OriginatingServer ?? string.Empty,
                Cmdlet = exchangeEvent.Operation ?? string.Empty,
                Caller = exchangeEvent.UserId ?? string.Empty,
                CmdletParameters = new List<Ellavan.ADA.ExchangeServer.AdminAuditLog.CmdletParameter>(),
                RunDateUTC = exchangeEvent.TimeGenerated.ToUniversalTime().ToString("s"),
                ExternalAccess = exchangeEvent.ExternalAccess,
                ObjectModified = exchangeEvent.ObjectId ?? string.Empty,
                Succeeded = exchangeEvent.ResultStatus.ToString()
            };

            // Only the first CurrentValue of each parameter is kept. An empty CurrentValue gives
            // the element type's default as Value.
            foreach (var param in exchangeEvent.Parameters)
            {
                _event.CmdletParameters.Add(new Ellavan.ADA.ExchangeServer.AdminAuditLog.CmdletParameter()
                {
                    Name = param.Name,
                    Value = param.CurrentValue.FirstOrDefault()
                });
            }

            return _event;
        }

        public ICollection<AdminAuditLog.AdminAuditLogEvent> Convert(ICollection<Ellavan.O365.AzureAd.ManagementApi.MaapiExchangeEvent> exchangeEvents)
        {
            var events = exchangeEvents.Select(Convert).Where(e => e != null).ToList();
            return events;
        }
    }
}
