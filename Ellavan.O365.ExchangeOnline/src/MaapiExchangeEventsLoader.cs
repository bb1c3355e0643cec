/*
 * Reads Maapi Exchange events from XML archive files at or after a time watermark and rewrites the
 * GUIDs in each event's "Parameters" values before passing the events on. Two resolver chains are
 * built in the constructor. Each is a cached resolver followed by fallbacks, and the recipient
 * chain tries the newest mailbox-permissions snapshot first when one exists. Both chains share one
 * lazily created PowerShell connection. The watermark advances per file, and the provider reads it
 * back through MapiLastEventTimeWritten.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Powershell;
using Ellavan.O365.AzureAd.ConfigurationDataModel;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.ManagementApi.Converter.ResolveGuid;
using Ellavan.O365.ExchangeOnline.ResolveGuid;
using Ellavan.O365.MailboxAudit;
using Ellavan.O365.MailboxPermissions;
using Ellavan.O365.MailboxPermissions.Snapshot;
using Ellavan.O365.MailboxPermissions.Snapshot.Abstract;
using Ellavan.O365.MailboxPermissions.SnapshotContext;
using Ellavan.O365.MailboxPermissions.SnapshotDataModel;
using Ellavan.Common.Services.General;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.ExchangeOnline
{
    public class MaapiExchangeEventsLoader : IDisposable
    {
        private readonly IGuidMemberResolver _guidMemberResolverOther;
        private readonly IGuidMemberResolver _guidMemberResolverRecipients;
        private readonly string _shortTermArchivePath;
        private readonly BaseSettings _settings;
        /// <summary>
        /// Building the Lazy opens nothing; the connection is created on first access of Value by
        /// either resolver chain.
        /// </summary>
        private Lazy<IPowershellConnection> _lazyConnection;
        private ExchangeOnlineSnapshot _exchangeOnlineSnapshot;
        private DateTime _mapiLastEventTimeWritten;

        public DateTime MapiLastEventTimeWritten => _mapiLastEventTimeWritten;

        public MaapiExchangeEventsLoader(string shortTermArchivePath, DateTime mapiLastEventTimeWritten,
            BaseSettings settings, ILogger logger)
        {
            _lazyConnection = new Lazy<IPowershellConnection>(() =>
                PsConnectionsCreator.CreateConnection(settings, logger));
            _shortTermArchivePath = shortTermArchivePath;
            _settings = settings;
            // The order matters: _lazyConnection and _settings must be assigned before the
            // resolvers are built, because CreateRecipientResolver reads _settings through
            // TryRetrieveSnapshot.
            _guidMemberResolverRecipients = CreateRecipientResolver();
            _guidMemberResolverOther = CreateNonRecipientResolver();
            SetMapiLastEventTimeWritten(mapiLastEventTimeWritten);
        }

        public IEnumerable<MaapiExchangeEvent> LoadMaapiEvents()
        {
            var repositoryManager = new MaapiRepositoryManager(_shortTermArchivePath);
            // The upper bound is DateTime.MaxValue, so every file from the watermark onward is
            // taken.
            var eventFiles = repositoryManager.GetFiles(MapiLastEventTimeWritten, DateTime.MaxValue);
            
            if (!eventFiles.Any())
                yield break;

            foreach (var eventFile in eventFiles)
            {
                Trace.TraceInformation(@"Loading {0} file to read events", eventFile.FileName);
                using (var maapiEvents = new XmlReader<MaapiExchangeEvent>(eventFile.FileName))
                {
                    // A read exception is only traced. The file counts as finished as soon as a
                    // null event comes back, whether or not an error occurred.
                    while (true)
                    {
                        Exception exception = null;
                        var maapiEvent = maapiEvents.SafeReadEvent(out exception);
                        
                        if (exception != null)
                        {
                            Trace.TraceError($"Warning: Unexpected error reading maapi events from the file \"{eventFile.FileName}\": {exception}");
                        }

                        if (maapiEvent == null)
                        {
                            break;
                        }

                        PreprocessEvent(maapiEvent);
                        yield return maapiEvent;
                    }
                }

                // The watermark moves only after a file's events have all been consumed. If the
                // consumer stops mid-file, it keeps the previous file's value.
                SetMapiLastEventTimeWritten(eventFile.LastEventTimeWritten);
            }
        }

        private void PreprocessEvent(MaapiExchangeEvent maapiEvent)
        {
            // Find returns null when the event has no "Parameters" entry, and the event then
            // passes through unchanged.
            var parameterProperty = maapiEvent.Parameters.Find(p => p.Name == @"Parameters");
            // The match is ordinal and case-sensitive. Operations containing "Recipient" use the
            // non-recipient chain, and all others use the recipient chain.
            var resolver = maapiEvent.Operation.Contains(@"Recipient") ? _guidMemberResolverOther : _guidMemberResolverRecipients;
            if (parameterProperty != null)
            {
                for (var i = 0; i < parameterProperty.CurrentValue.Count; i++)
                {
                    Guid guid;
                    // Values that are not GUIDs, and GUIDs that are not resolved, stay as they
                    // are. Resolved values replace the entry in place, which changes the event
                    // object itself.
                    if (Guid.TryParse(parameterProperty.CurrentValue[i], out guid) && resolver.TryResolveGuid(guid, out var resolved))
                    {
                        parameterProperty.CurrentValue[i] = resolved;
                    }
                }
            }
        }

        private IGuidMemberResolver CreateRecipientResolver()
        {
            // The order of AddNext sets the fallback order: snapshot (when present), then
            // PowerShell, then AsIsGuidMemberResolver last.
            var resolver = new CachedGuidMemberResolver();
            if (TryRetrieveSnapshot(_settings))
                resolver.AddNext(new SnapshotGuidResolver(_exchangeOnlineSnapshot));

            resolver.AddNext(new PowerShellGetExoRecipientGuidMemberResolver(_lazyConnection));
            resolver.AddNext(new AsIsGuidMemberResolver());

            return resolver;
        }

        private IGuidMemberResolver CreateNonRecipientResolver()
        {
            var resolver = new CachedGuidMemberResolver();
            resolver.AddNext(new PowerShellGetSecurityPrincipalGuidMemberResolver(_lazyConnection));
            resolver.AddNext(new AsIsGuidMemberResolver());
            return resolver;
        }

        private bool TryRetrieveSnapshot(BaseSettings settings)
        {
            _exchangeOnlineSnapshot = null;

            var repositoryPathManager = new RepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            var lastSession = PermissionsSnapshotPathManager.GetSessions(repositoryPathManager.GetMailboxPermissionsItemPath()).LastOrDefault();
            // LastOrDefault yields default(DateTime) when there are no sessions, and that is
            // treated as no snapshot.
            if (lastSession.Equals(new DateTime()))
            {
                return false;
            }

            var pathManager = new PermissionsSnapshotPathManager(repositoryPathManager.GetMailboxPermissionsItemPath(), lastSession);
            _exchangeOnlineSnapshot = new ExchangeOnlineSnapshot(pathManager);

            return true;
        }
        private void SetMapiLastEventTimeWritten(DateTime mapiLastEventTimeWritten)
        {
            _mapiLastEventTimeWritten = mapiLastEventTimeWritten;
        }
        
        public void Dispose()
        {
            // Checking IsValueCreated avoids opening a connection only to dispose it.
            if (_lazyConnection.IsValueCreated)
            {
                _lazyConnection.Value.Dispose();
            }
            _exchangeOnlineSnapshot?.Dispose();
        }
    }
}
