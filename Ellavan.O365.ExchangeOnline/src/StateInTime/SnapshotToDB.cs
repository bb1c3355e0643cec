/*
 * Uploads an Exchange Online snapshot through an uploader context. Each of six snapshot
 * collections is wrapped in an enumerator that converts items with the processor only when Current
 * is read. One SnapshotUploader then drains the collections one after another into the context,
 * which is opened if needed, refreshed and closed at the end.
 */
namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    using Ellavan.Common.DatabaseServices.StateInTime;
    using Ellavan.Common.StateInTimeUpload;
    using MailboxPermissions;
    using MailboxPermissions.Snapshot;
    using ADA.ExchangeServer;

    internal class SnapshotToDB
    {
        private ISnapshotToDbProcessor _xmlToDBProcessor;
        private ISnapshotUploaderContext _snapshotUploader;
        private IExchangeOnlineSnapshot _snapshot;


        public SnapshotToDB(ISnapshotToDbProcessor xmlToDBProcessor, ISnapshotUploaderContext snapshotUploader,
            IExchangeOnlineSnapshot snapshot)
        {
            _snapshotUploader = snapshotUploader;
            _xmlToDBProcessor = xmlToDBProcessor;
            _snapshot = snapshot;
        }

        internal void Upload()
        {
            // A null item in any collection comes out as a null Current rather than a processor
            // call.
            var mailboxesEnumerator = new SnapshotEnumerator<Mailbox>(_xmlToDBProcessor,
                _snapshot.Mailboxes.GetEnumerator());

            // Group objects are typed as Mailbox, so they go through the same enumerator type as
            // ordinary mailboxes.
            var groupsEnumerator = new SnapshotEnumerator<Mailbox>(_xmlToDBProcessor,
                _snapshot.GroupObjects.GetEnumerator());

            var mailFoldersEnumerator = new SnapshotEnumerator<MailFolder>(_xmlToDBProcessor,
                _snapshot.MailFolders.GetEnumerator());

            var notResolvedObjectEnumerator =
                new SnapshotEnumerator<NotResolvedObject>(_xmlToDBProcessor, _snapshot.UnmappedPrincipals.GetEnumerator());

            var unifiedGroupsEnumerator =
                new SnapshotEnumerator<UnifiedGroup>(_xmlToDBProcessor, _snapshot.UnifiedGroups.GetEnumerator());

            var securityPrincipalsEnumerator =
                new SnapshotEnumerator<PSSecurityPrincipal>(_xmlToDBProcessor, _snapshot.SecurityPrincipals.GetEnumerator());


            var snapshotUploader = new SnapshotUploader();

            // An already open context is reused instead of being opened again, and either way
            // Upload closes it at the end.
            if (_snapshotUploader.IsOpen == false)
            {
                _snapshotUploader.Open();
            }

            snapshotUploader.Process(mailboxesEnumerator, _snapshotUploader);
            snapshotUploader.Process(groupsEnumerator, _snapshotUploader);
            snapshotUploader.Process(unifiedGroupsEnumerator, _snapshotUploader);
            snapshotUploader.Process(notResolvedObjectEnumerator, _snapshotUploader);
            snapshotUploader.Process(mailFoldersEnumerator, _snapshotUploader);
            snapshotUploader.Process(securityPrincipalsEnumerator, _snapshotUploader);

            // Refresh runs once, after all six collections are processed, and then the context is
            // closed.
            _snapshotUploader.Refresh();
            _snapshotUploader.Close();
        }
    }
}
