// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (177): the VMA
// e-mail notifications (initial collection, summary of changes, licence error), sent through 053's
// MailSender (the product's native e-mail component; where it cannot load, the send fails and the
// caller's warning path runs).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.Reporting.MailNotification;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Email.Sender;
using MailCommon = Ellavan.Common.Reporting.MailNotification.Common;

namespace Ellavan.Vma.Common.Email.Sender
{
    public enum SendStatus
    {
        Unknown = 0,
        Sent,
        NoData,
        NoRecipients,
        NoChanges
    }

    public sealed class RecipientStatus
    {
        public RecipientStatus(string address, string error)
        {
            Address = address;
            Error = error;
        }

        public string Address { get; }
        /// <summary>Null when the message reached the recipient.</summary>
        public string Error { get; }
    }

    public sealed class SendEmailResult
    {
        public SendEmailResult(SendStatus status, IEnumerable<RecipientStatus> recepientsStatus = null, int errorCode = 0)
        {
            Status = status;
            RecepientsStatus = (recepientsStatus ?? Enumerable.Empty<RecipientStatus>()).ToArray();
            ErrorCode = errorCode;
        }

        public SendStatus Status { get; }
        public RecipientStatus[] RecepientsStatus { get; }
        public int ErrorCode { get; }
    }
}

namespace Ellavan.Vma.Common.EmailNotifier
{
    public static class EmailConfigurationHelper
    {
        /// <summary>The changes buffered for an object's next e-mail: root\EmailBuffer\<object>.</summary>
        public static string GetEmailBufferPath(string rootPath, string objectName)
        {
            return Path.Combine(Path.Combine(rootPath, "EmailBuffer"), objectName);
        }
    }

    public abstract class EmailNotifierBase
    {
        protected EmailNotifierBase(HostInfo hostInfo, ILicenseManager licenseManager, CollectResult previousResult, CancellationToken token)
        {
            HostInfo = hostInfo;
            LicenseManager = licenseManager;
            PreviousResult = previousResult;
            Token = token;
        }

        protected HostInfo HostInfo { get; }
        protected ILicenseManager LicenseManager { get; }
        protected CollectResult PreviousResult { get; }
        protected CancellationToken Token { get; }

        protected abstract MailCommon.XsltPack Pack { get; }
        protected abstract string Subject { get; }
        protected virtual bool IsFirstCollection => false;
        protected virtual IEnumerable<IACNode> Changes => Enumerable.Empty<IACNode>();

        /// <summary>Sends to the enabled recipients; a failed send is reported per recipient.</summary>
        public SendEmailResult Send()
        {
            var recipients = HostInfo.NotificationConfiguration.EmailRecipients.Where(r => r.Value).Select(r => r.Key).ToList();
            if (recipients.Count == 0)
                return new SendEmailResult(SendStatus.NoRecipients);
            Token.ThrowIfCancellationRequested();

            var meta = new ReportMetaInfo
            {
                LicenseType = LicenseManager.Type,
                DaysLeft = LicenseManager.DaysLeft,
                ProductDisplayName = ProductInfo.Get().ProductName,
                ProductCode = ProductInfo.Get().ProductName,
                ComputerFqdn = Environment.MachineName,
            };
            Guid.TryParse(HostInfo.ProductInstallationId, out var moGuid);
            try
            {
                using (var sender = new MailSender(Pack, moGuid, Guid.NewGuid(), recipients, HostInfo.SavePath))
                {
                    sender.Init(meta, Subject, IsFirstCollection, StateOf(PreviousResult));
                    sender.AddChanges(Changes);
                    sender.Send();
                }
                return new SendEmailResult(SendStatus.Sent, recipients.Select(r => new RecipientStatus(r, null)));
            }
            catch (Hrx ex)
            {
                Trace.TraceError("Unable to send the e-mail: " + ex);
                return new SendEmailResult(SendStatus.Unknown, errorCode: ex.ErrorCode);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Trace.TraceError("Unable to send the e-mail: " + ex);
                return new SendEmailResult(SendStatus.Unknown, recipients.Select(r => new RecipientStatus(r, ex.Message)));
            }
        }

        private static MailCommon.CollectionState StateOf(CollectResult result)
        {
            if ((result & (CollectResult.Error | CollectResult.Failed | CollectResult.LoadFullConfigurationFail)) != 0)
                return MailCommon.CollectionState.Error;
            return result.HasFlag(CollectResult.Warning) ? MailCommon.CollectionState.Warning : MailCommon.CollectionState.Success;
        }
    }

    public sealed class InitialEmailNotifier : EmailNotifierBase
    {
        public InitialEmailNotifier(HostInfo hostInfo, ILicenseManager licenseManager, CollectResult previousResult, CancellationToken token)
            : base(hostInfo, licenseManager, previousResult, token) { }

        protected override MailCommon.XsltPack Pack => MailCommon.XsltPack.Regular;
        protected override string Subject => "VMware Auditing: initial data collected for " + HostInfo.ManagedObjectName;
        protected override bool IsFirstCollection => true;
    }

    public sealed class SummaryEmailNotifier : EmailNotifierBase
    {
        private readonly IACNode[] _changes;

        public SummaryEmailNotifier(HostInfo hostInfo, ILicenseManager licenseManager, IEnumerable<IACNode> changes, CollectResult previousResult, CancellationToken token)
            : base(hostInfo, licenseManager, previousResult, token)
        {
            _changes = changes.ToArray();
        }

        protected override MailCommon.XsltPack Pack => MailCommon.XsltPack.Regular;
        protected override string Subject => "VMware Auditing: summary of changes for " + HostInfo.ManagedObjectName;
        protected override IEnumerable<IACNode> Changes => _changes;
    }

    public sealed class LicenseEmailNotifier : EmailNotifierBase
    {
        public LicenseEmailNotifier(HostInfo hostInfo, ILicenseManager licenseManager, CollectResult previousResult, CancellationToken token)
            : base(hostInfo, licenseManager, previousResult, token) { }

        protected override MailCommon.XsltPack Pack => MailCommon.XsltPack.LicenseExpiration;
        protected override string Subject => "VMware Auditing: the license is not valid, data is not collected";
    }
}

namespace Ellavan.Vma.ChangeProcessing
{
    public interface IAcNodeChangesProvider
    {
        IEnumerable<IACNode> GetChanges();
    }

    public static class AcNodeChangesProviderFactory
    {
        /// <summary>The changes buffered for each item's e-mail (binary node files, *.bin).</summary>
        public static IAcNodeChangesProvider GetEmailProvider(string savePath, IEnumerable<string> hostItemNames, CancellationToken token)
        {
            return new BufferChangesProvider(hostItemNames.Select(n => Ellavan.Vma.Common.EmailNotifier.EmailConfigurationHelper.GetEmailBufferPath(savePath, n)).ToArray(), token);
        }

        private sealed class BufferChangesProvider : IAcNodeChangesProvider
        {
            private readonly string[] _folders;
            private readonly CancellationToken _token;

            public BufferChangesProvider(string[] folders, CancellationToken token)
            {
                _folders = folders;
                _token = token;
            }

            public IEnumerable<IACNode> GetChanges()
            {
                foreach (var folder in _folders.Where(Directory.Exists))
                {
                    foreach (var file in Directory.GetFiles(folder, "*.bin").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        _token.ThrowIfCancellationRequested();
                        yield return Ellavan.AuditCore.NodeSerialization.NodeBytes.FromBytes(File.ReadAllBytes(file));
                    }
                }
            }
        }
    }
}
