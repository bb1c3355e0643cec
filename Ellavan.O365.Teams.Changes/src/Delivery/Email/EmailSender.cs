/*
 * Builds a change-notification email through an IEmailNotificationClient and turns the client's
 * reply into an EmailSendResult. The client is either injected through SetClient or created from
 * ComponentsFactory on the first send, and Dispose releases only a client created that way.
 * SendEmail streams the changes from EmailGenerator into the client chunk by chunk. It then sets
 * sending options and adds recipients, either from the generator or from the config server.
 * Finally it sends and parses the reply node. Interop failures (Hrx) become a Rejected result, and
 * once the try block is entered the client is cleared and the reply node is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Interop;
using Ellavan.Interop.Interfaces;
using Ellavan.O365.Teams.Common.Logging;

namespace Ellavan.O365.Teams.Changes.Delivery.Email
{
    public partial class EmailSender
    {
        private readonly EmailGenerator _emailGenerator;
        private IEmailNotificationClient _emailNotificationClient;
        /// <summary>
        /// Set to true only when SendEmail created the client itself; Dispose checks it so that a
        /// caller-supplied client is left for its owner to release.
        /// </summary>
        private bool _isInternalEmailNotificationClient;

        public EmailSender(EmailGenerator emailGenerator)
        {
            _emailGenerator = emailGenerator;
        }

        /// <summary>
        /// After this, the field is null, so a later SendEmail creates and owns a fresh client.
        /// </summary>
        public void Dispose()
        {
            if (_isInternalEmailNotificationClient)
            {
                _emailNotificationClient?.Dispose();
                _emailNotificationClient = null;
            }
        }

        /// <summary>
        /// A client supplied here stops the next SendEmail from looking one up in the factory.
        /// </summary>
        public void SetClient(IEmailNotificationClient notificationClient)
        {
            _emailNotificationClient = notificationClient;
        }

        /// <summary>
        /// Passes an empty change sequence to the full overload, so options and recipients still
        /// come from the generator.
        /// </summary>
        public EmailSendResult SendEmail(CancellationToken cancellationToken)
        {
            return SendEmail(Enumerable.Empty<IACNode>(), cancellationToken);
        }

        public EmailSendResult SendEmail(IEnumerable<IACNode> changes, CancellationToken cancellationToken)
        {
            // This check sits outside the try block, so a call that is already cancelled throws
            // before the client is touched and before any cleanup runs.
            cancellationToken.ThrowIfCancellationRequested();

            // Declared outside the try block so that the finally block can dispose whatever reply
            // Send produced.
            IACNode result = null;
            EmailSendResult sendResult = null;

            try
            {
                // A client is created lazily, and only when none was injected.
                if (_emailNotificationClient == null)
                {
                    _emailNotificationClient = ComponentsFactory
                        .GetInstance<IEmailNotificationClient>(EmailNotificationClientComponentName);
                    _isInternalEmailNotificationClient = true;
                }

                // The options are set again after the loop, so the client also receives the
                // generator's nodes as they stand once every chunk is processed.
                _emailNotificationClient.SetEmailSendingOptions(_emailGenerator.CollectorDataNode,
                    _emailGenerator.SummaryDataNode);
                // Chunk size comes from the client's limit, and each chunk node is disposed right
                // after the client takes it.
                foreach (var changesNode in _emailGenerator.ProcessChanges(changes,
                    _emailNotificationClient.MaxChangesPerProcessingChunk()))
                {
                    _emailNotificationClient.AddChanges(changesNode);
                    changesNode.Dispose();
                }

                _emailNotificationClient.SetEmailSendingOptions(_emailGenerator.CollectorDataNode,
                    _emailGenerator.SummaryDataNode);

                // Recipients come from the generator's node when it has one; otherwise the client
                // loads them from the config server.
                if (_emailGenerator.EmailsNode != null)
                {
                    _emailNotificationClient.AddEmails(_emailGenerator.EmailsNode);
                }
                else
                {
                    _emailNotificationClient.ReadEmailsFromConfigServer();
                }

                // This is the last cancellation point before the actual send.
                cancellationToken.ThrowIfCancellationRequested();

                Logger.Info("Sending email.");
                _emailNotificationClient.Send(out result);

                sendResult = ParseSendResult(result);
            }
            catch (Hrx e)
            {
                // Any interop failure in the steps above is reported as Rejected with the
                // exception's code and description, so ProcessResult logs the description and
                // permits a retry only for one specific code.
                sendResult = new EmailSendResult
                {
                    Status = SendStatus.Rejected,
                    ErrorCode = e.GetErrorCode(),
                    Message = e.GetDescription(),
                    RecepientsStatus = Enumerable.Empty<RecipientStatus>()
                };
            }
            finally
            {
                // Clearing runs after success and after an interop failure, so a reused client
                // starts the next call empty; other exceptions still propagate after this cleanup.
                _emailNotificationClient?.Clear();
                result?.Dispose();
            }

            return sendResult;
        }

        /// <summary>
        /// A null reply maps to Unknown with no recipients; otherwise the status, the error code
        /// (default 0) and the per-recipient results are read from the node.
        /// </summary>
        internal static EmailSendResult ParseSendResult(IACNode result)
        {
            Logger.Info("Email sending result: " + result?.ToStringPresentation(true));

            if (result == null)
            {
                return new EmailSendResult
                {
                    Status = SendStatus.Unknown,
                    ErrorCode = 0,
                    RecepientsStatus = Enumerable.Empty<RecipientStatus>()
                };
            }

            // Each attribute of the child node is one recipient, keyed by address; for example, an
            // address whose value equals NoErrorMessage gets a null Error, and any other text is
            // kept as the Error; with no child node the list is empty.
            var recepientsStatus = result.CheckChildByName(RecipientsStatusNodeName)
                ?.AttributesDict
                .Select(pair => new RecipientStatus
                {
                    Address = pair.Key,
                    Error = pair.Value.GetString() == NoErrorMessage ? null : pair.Value.GetString()
                }) ?? new RecipientStatus[0];

            var errorCode = result.GetAttributeInt32(ErrorCodeAttributeName, 0);
            var statusString = result.GetAttributeString(SendMessageResultAttributeName, String.Empty);

            // The status text must match a known constant exactly; a missing status (empty
            // default) or an unrecognised one becomes Unknown, which ProcessResult reports without
            // retry.
            return statusString switch
            {
                AcceptedForDeliveryStatusString => new EmailSendResult
                    {Status = SendStatus.Accepted, ErrorCode = errorCode, RecepientsStatus = recepientsStatus},
                ClientIsBusy => new EmailSendResult
                    {Status = SendStatus.Busy, ErrorCode = errorCode, RecepientsStatus = recepientsStatus},
                ErrorStatusString => new EmailSendResult
                    {Status = SendStatus.Error, ErrorCode = errorCode, RecepientsStatus = recepientsStatus},
                _ => new EmailSendResult
                    {Status = SendStatus.Unknown, ErrorCode = errorCode, RecepientsStatus = recepientsStatus},
            };
        }
    }
}
