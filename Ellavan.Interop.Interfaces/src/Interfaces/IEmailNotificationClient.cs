using System;
using System.Runtime.InteropServices;
using Ellavan.AuditCore;

namespace Ellavan.Interop.Interfaces
{
    /// <summary>
    /// Fixed COM interface ID. Set options before adding changes, because AddChanges cannot alter
    /// them. Keep each batch of changes within MaxChangesPerProcessingChunk. Call Clear before
    /// reusing the client.
    /// </summary>
    [GuidAttribute("47E7C91E-3164-4DCF-9DC9-56ADBE06BB6E")]
    public interface IEmailNotificationClient : IDisposable
    {
        /// <summary>
        /// Returns max number of changes, that could be processed at one processing chunk.
        /// </summary>
        /// <returns>Max number of changes</returns>
        uint MaxChangesPerProcessingChunk();

        /// <summary>
        /// Sets options, needed for sending emails. All this options could not be changed by AddChanges method.
        /// </summary>
        /// <param name="pCollectorData">ACNode collector data.</param>
        /// <param name="pSummaryData">ACNode summary data.</param>
        void SetEmailSendingOptions(IACNode pCollectorData, IACNode pSummaryData);

        /// <summary>
        /// Counterpart to AddEmails: recipients come from the configuration server instead of a
        /// node supplied by the caller.
        /// </summary>
        void ReadEmailsFromConfigServer();

        /// <summary>
        /// Adds emails to the sender. Passed node should be in the format, that is returned by GetAllEmails method of IConfigurationServerClient interface.
        /// </summary>
        /// <param name="pEmails">ACNode emails.</param>
        void AddEmails(IACNode pEmails);

        /// <summary>
        /// Adds changes, that will be used for sending new email.
        /// </summary>
        /// <param name="pChanges">ACNode changes.</param>
        void AddChanges(IACNode pChanges);

        /// <summary>
        /// Check if emails was sent successfully.
        /// </summary>
        /// <param name="ppPutRecordResult">IACNode</param>
        void Send(out IACNode ppPutRecordResult);

        /// <summary>
        /// Check if emails was sent successfully.
        /// </summary>
        /// <param name="ppPutRecordResult">IACNode</param>
        void SendAsync(out IACNode ppPutRecordResult);

        /// <summary>
        /// Clear temporary collections and variables.
        /// </summary>
        void Clear();
    }
}
