// Written from its callers (120 ReportDataManager, 141 WriterWrapper): the folder that keeps, for
// every report data set, the log of the positions already copied to the audit archive.
using System;
using System.IO;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Reports
{
    public class LogDataHolder : ILogDataHolder<string, string>
    {
        private const string PositionLogExtension = ".position";
        private readonly string _folder;
        private readonly string _extension;
        private readonly IDataSetAccessorFactory _dataSetAccessorFactory;

        /// <summary>extension: that of the files this folder also holds (the event files), which a position log never takes.</summary>
        public LogDataHolder(string folder, string extension, IDataSetAccessorFactory dataSetAccessorFactory)
        {
            _folder = folder ?? throw new ArgumentNullException(nameof(folder));
            _extension = extension ?? string.Empty;
            _dataSetAccessorFactory = dataSetAccessorFactory ?? throw new ArgumentNullException(nameof(dataSetAccessorFactory));
        }

        public bool Exists => Directory.Exists(_folder);

        public void Create() => Directory.CreateDirectory(_folder);

        /// <summary>The position log of the data set named key: a file of this folder named after the data set.</summary>
        public DataStorageItem<string, long, long> GetPositionLog(string key)
        {
            var name = Path.GetFileName(key);
            if (_extension.Length > 0 && name.EndsWith(_extension, StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - _extension.Length);
            var fileName = Path.Combine(_folder, name + PositionLogExtension);
            return new DataStorageItem<string, long, long>(key,
                _dataSetAccessorFactory.GetDataSet(fileName, new DataContractObjectSerializer<long>(), DataSetTraits.AutoFlush));
        }
    }
}
