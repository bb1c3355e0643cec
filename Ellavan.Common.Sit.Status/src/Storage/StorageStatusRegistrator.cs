/*
 * Tracks status for one storage context in two places. Each added error or warning is combined at
 * once into the stored level and also into a local level, which is reset to Success when an
 * operation starts. On finish, the local level is saved; it covers only additions made since the
 * last start or construction.
 */
using Ellavan.Common.Sit.Storage;
using System;

namespace Ellavan.Common.Sit.Status.Storage
{
    internal class StorageStatusRegistrator : IStatusRegistrator
    {
        private readonly IStorage<StatusLevel> _storage;
        private StatusLevel _localStatusLevel;

        public StorageStatusRegistrator(IStorage<StatusLevel> storage)
        {
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            // Starting at Success means an operation with no errors or warnings saves Success when
            // it finishes.
            _localStatusLevel = StatusLevel.Success;
        }


        public void NotifyOperationStarted() => ResetStatus();


        public bool AddError(Exception ex)
        {
            AddError();
            return true;
        }


        public bool AddError(string message)
        {
            AddError();
            return true;
        }


        public bool AddWarning(Exception ex)
        {
            AddWarning();
            return true;
        }


        public bool AddWarning(string message)
        {
            AddWarning();
            return true;
        }


        public void NotifyOperationFinished() => _storage.Save(_localStatusLevel);

        private void ResetStatus() => _localStatusLevel = StatusLevel.Success;

        private void AddError()
        {
            // Loading, combining and saving here makes the stored level show the error before the
            // operation finishes.
            _storage.Save(_storage.Load().Sum(StatusLevel.Error));
            _localStatusLevel = _localStatusLevel.Sum(StatusLevel.Error);
        }

        private void AddWarning()
        {
            _storage.Save(_storage.Load().Sum(StatusLevel.Warning));
            _localStatusLevel = _localStatusLevel.Sum(StatusLevel.Warning);
        }
    }
}
