/*
 * Splits a site collection's objects by type between two consumers. List items go to the first
 * constructor argument and list item files to the second, while every other type is dropped.
 */
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Sit.Snapshot.Processor;
using Ellavan.Spa.Sit.Snapshot.Reader;
using SPObject = Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection.SPObject;

#pragma warning disable 618
namespace Ellavan.Spa.Sit.Snapshot.Processor.EveryoneSharedObjects
{
    #pragma warning restore 618
    class ListItemsAndDocumentsScSnapshotProcessor : ISiteCollectionSnapshotProcessor
    {
        private readonly IConsumer<SPObject> _listItemsConsumer;
        private readonly IConsumer<SPObject> _sanctionedSharedFilesConsumer;
        
        /// <summary>
        /// The parameter names differ from the fields: sharedFolderConsumer becomes the list item
        /// consumer, and consumer receives the files.
        /// </summary>
        public ListItemsAndDocumentsScSnapshotProcessor(IConsumer<SPObject> sharedFolderConsumer, IConsumer<SPObject> consumer)
        {
            _listItemsConsumer = sharedFolderConsumer;
            _sanctionedSharedFilesConsumer = consumer;
        }

        public void Process(ISiteCollectionSnapshotReader snapshotReader)
        {
            DispatchObjects(snapshotReader, _listItemsConsumer, _sanctionedSharedFilesConsumer);
        }

        private void DispatchObjects(ISiteCollectionSnapshotReader childrenProvider,
            IConsumer<SPObject> listItemsConsumer, IConsumer<SPObject> documentsConsumer)
        {
            // The two type checks exclude each other, so each object reaches at most one consumer,
            // in the order the provider yields them.
            foreach (var child in childrenProvider.GetObjectProvider())
            {
                if (child.Type == ObjectType.ListItem)
                {
                    listItemsConsumer.Put(child);
                }

                if (child.Type == ObjectType.ListItemFile)
                {
                    documentsConsumer.Put(child);
                }
            }
        }

        /// <summary>
        /// The consumers are not disposed here, so whoever supplied them keeps ownership.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
