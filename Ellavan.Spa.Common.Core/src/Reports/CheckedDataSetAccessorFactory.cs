/*
 * Wraps a Data.DataSetAccessorFactory so that each data set it hands out is built on a
 * CheckedDataSetFactory. That factory wraps the default factory for the serializer and gets T's
 * default equality comparer, the repeatable record count and ReadLogDataErrorHandler as its
 * ReadDataNotEquals handler.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore.Common;
using Ellavan.AuditCore.Node;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Reports
{
    public class CheckedDataSetAccessorFactory : IDataSetAccessorFactory
    {
        private readonly Data.DataSetAccessorFactory _factory;
        private readonly uint _repeatableRecordCount;
        private EventHandler _readLogDataErrorHandler;
        public CheckedDataSetAccessorFactory(Data.DataSetAccessorFactory factory, uint repeatableRecordCount)
        {
            _factory = factory;
            _repeatableRecordCount = repeatableRecordCount;
        }
        public IFileDataSetAccessor<T> GetDataSet<T>(string fileName, IObjectSerializer<T> serializer, DataSetTraits traits)
        {
            // The handler is read here when the data set is created. Setting
            // ReadLogDataErrorHandler later does not change accessors that were already returned.
            var saveFactory = new CheckedDataSetFactory<T, VersionHeader>(_factory.GetDefaultDataSetFactory(serializer),
                EqualityComparer<T>.Default, _repeatableRecordCount)
            {
                ReadDataNotEquals = ReadLogDataErrorHandler
            };
            return _factory.GetDataSet(fileName, saveFactory, traits);
        }

        public EventHandler ReadLogDataErrorHandler { get => _readLogDataErrorHandler; set => _readLogDataErrorHandler = value; }
    }
}
