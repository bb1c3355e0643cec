/*
 * Disposable contract that reads from folders and a batch of objects, and exposes an
 * IMissingFoldersReader.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    public interface IDataFolderClassificationsReader : IDisposable
    {
        void Read(IEnumerable<DataClassificationObject> dcFolders, IEnumerable<DataClassificationObject> batchObjects);

        IMissingFoldersReader MissingFoldersReader { get; }
    }
}
