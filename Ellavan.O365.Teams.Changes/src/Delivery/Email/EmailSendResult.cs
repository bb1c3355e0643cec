using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Changes.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Teams.Changes.Delivery.Email
{
    /// <summary>
    /// Interprets the outcome of one send attempt, turning it into a completion code, health-log
    /// warnings and a retry decision.
    /// </summary>
    public class EmailSendResult
    {
        public int ErrorCode { get; internal set; }
        public string Message { get; internal set; }

        public SendStatus Status { get; internal set; }

        public IEnumerable<RecipientStatus> RecepientsStatus { get; internal set; }

        /// <summary>
        /// Returns Success for Accepted or any unlisted status; every other path either logs per
        /// recipient or ends as Error.
        /// </summary>
        public Common.CompletionCode ProcessResult(IHealthLog healthLog, out bool mayRetry)
        {
            mayRetry = true;
            string healthLogMessage = null;
            Common.CompletionCode completionCode = Common.CompletionCode.Success;

            switch (Status)
            {
                case SendStatus.Unknown:
                    healthLogMessage = Properties.Resources.EmailUnknownDeliveryStatus;
                    mayRetry = false;
                    break;
                case SendStatus.Rejected:
                    healthLogMessage = String.Format(Properties.Resources.UnexpectedMailError, Message);
                    // Only this one error code from a rejected send allows a retry; any other
                    // rejection is final.
                    mayRetry = ErrorCode == -2147219963;
                    break;
                case SendStatus.Busy:
                    healthLogMessage = Properties.Resources.EmailClientIsBusy;
                    break;
                case SendStatus.Error:
                    // Per-recipient errors take precedence over the overall error code, so
                    // ErrorCode is ignored when any recipient failed.
                    if (RecepientsStatus.Any(status => !String.IsNullOrEmpty(status.Error)))
                    {
                        foreach (var recepientsStatus in
                            RecepientsStatus.Where(status => !String.IsNullOrEmpty(status.Error)))
                        {
                            healthLogMessage = String.Format(Properties.Resources.EmailRecepientDeliveryFailed,
                                recepientsStatus.Address, recepientsStatus.Error);
                            healthLog.WriteEvent(Events.CommonWarningWithoutItemEvent(healthLogMessage));
                        }

                        // The per-recipient warnings are already written, so the message is
                        // cleared to stop the shared block below from adding a second warning and
                        // forcing Error.
                        mayRetry = false;
                        healthLogMessage = null;
                        // Error only when every recipient failed; with at least one success the
                        // result is Warning.
                        completionCode = RecepientsStatus.All(status => !String.IsNullOrEmpty(status.Error))
                            ? Common.CompletionCode.Error
                            : Common.CompletionCode.Warning;
                    }
                    else if (ErrorCode != 0)
                    {
                        var exception = new Hrx(ErrorCode).Message;
                        healthLogMessage = String.Format(Properties.Resources.EmailDeliveryError, exception);
                    }
                    else
                    {
                        healthLogMessage = Properties.Resources.EmailDeliveryFailed;
                    }

                    break;
                case SendStatus.Accepted:
                default:
                    break;
            }

            // Any message set above means the send did not fully succeed, so it overrides the
            // completion code with Error.
            if (healthLogMessage != null)
            {
                completionCode = Common.CompletionCode.Error;
                healthLog.WriteEvent(Events.CommonWarningWithoutItemEvent(healthLogMessage));
            }

            return completionCode;
        }
    }
}
