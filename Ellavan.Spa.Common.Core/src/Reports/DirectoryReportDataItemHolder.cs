/*
 * Holds report items stored as files in one folder, and the folder path is its only state. Each
 * storage access builds a new DirectoryDataStorage over the current path. MoveTo and
 * ChangeParentFolder move that storage first and then update the path. GetSortedItems orders items
 * by the date extracted from each item's file name, newest first.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Reports
{
    public class DirectoryReportDataItemHolder<TItem> : ReportDataItemHolder<string, TItem, long>
        where TItem : class
    {
        private static readonly ILog _log = LogManager.GetCurrentClassLogger();
        private string _folder;
        public DirectoryReportDataItemHolder(string folder, FileSystemObjectNameGenerator.FileParameters eventFileTemplate,
            FileSystemObjectNameGenerator fileNameGenerator, DataSetAccessorFactory dataSetAccessorFactory)
            : base(eventFileTemplate, fileNameGenerator, dataSetAccessorFactory)
        {
            _folder = folder;
        }

        public void MoveTo(string newFolder)
        {
            _log.DebugFormat(CultureInfo.InvariantCulture,"Moved folder to: {0}", newFolder);
            // The storage is moved before the path is updated, so if the move throws, the holder
            // still points at the old folder.
            GetInternalStorage().MoveTo(newFolder);
            _folder = newFolder;
        }

        public string GetFolder() => _folder;

        public override bool Exists => System.IO.Directory.Exists(_folder);

        public override void Create() => System.IO.Directory.CreateDirectory(_folder);

        public override void Delete()
        {
            _log.DebugFormat(CultureInfo.InvariantCulture,"Deleted folder {0}", _folder);
            base.Delete();
        }

        public override IEnumerable<DataStorageItem<string, TItem, long>> GetSortedItems()
        {
            var items = GetItems();
            // ToDictionary throws if two file names yield the same extracted date, for example two
            // files carrying the same date stamp.
            var dict1 = items.ToDictionary(
                x => fileNameGenerator.ExtractFileDate(x.Key, eventFileTemplate),
                x => x);
            return dict1.OrderByDescending(x => x.Key).Select(x => x.Value);
        }

        internal void ChangeParentFolder(string elementName)
        {
            DirectoryDataStorage tempStorage;
            var helper = new DataStorageMoveHelper(elementName);
            var originalStorage = GetInternalStorage();
            tempStorage = originalStorage;
            helper.Move(tempStorage);
            // The new path is read back from the moved storage because the helper decides where
            // the folder ends up.
            _folder = tempStorage.GetFolder();
        }

        protected override IDataStorage<string, long> GetDataStorage()
        {
            return GetInternalStorage();
        }
        private DirectoryDataStorage GetInternalStorage()
        {
            // Nothing is cached, so every call sees the current path.
            return new DirectoryDataStorage(_folder, DataSetAccessorFactory);
        }
    }
}
