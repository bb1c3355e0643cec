// Written from its callers (141 DirectoryReportDataItemHolder, 120 ReportDataManager): first in
// Ellavan.Spa.Common/src/Data/Holders.cs, here because it is an IReportDataHolder (IFileStorage) of 141.
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Reports;

namespace Ellavan.Spa.Common.Data
{
    /// <summary>The report data kept in a data storage, with files named by a name generator.</summary>
    public abstract class ReportDataItemHolder<TKey, TItem, TPosition> : IReportDataHolder<TKey, TItem, TPosition>
    {
        protected readonly FileSystemObjectNameGenerator.FileParameters eventFileTemplate;
        protected readonly FileSystemObjectNameGenerator fileNameGenerator;

        protected ReportDataItemHolder(FileSystemObjectNameGenerator.FileParameters eventFileTemplate, FileSystemObjectNameGenerator fileNameGenerator, DataSetAccessorFactory dataSetAccessorFactory)
        {
            this.eventFileTemplate = eventFileTemplate;
            this.fileNameGenerator = fileNameGenerator;
            DataSetAccessorFactory = dataSetAccessorFactory;
        }

        public DataSetAccessorFactory DataSetAccessorFactory { get; }

        protected abstract IDataStorage<TKey, TPosition> GetDataStorage();

        public IEnumerable<DataStorageItem<TKey, TItem, TPosition>> GetItems() => GetDataStorage().GetItems<TItem>();

        public abstract IEnumerable<DataStorageItem<TKey, TItem, TPosition>> GetSortedItems();

        public void AddFile(string fileName, bool move) => GetDataStorage().AddFile(fileName, move);

        public virtual void Delete() => GetDataStorage().Delete();

        /// <summary>Whether the storage is there (120 ReportDataManager).</summary>
        public abstract bool Exists { get; }

        /// <summary>Makes the storage (120 ReportDataManager).</summary>
        public abstract void Create();
    }
}
