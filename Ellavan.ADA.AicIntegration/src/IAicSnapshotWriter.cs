/*
 * Disposable snapshot writer that writes per domain controller, then either commits or undoes.
 */
using System;

namespace Ellavan.ADA.AicIntegration
{
    internal interface IAicSnapshotWriter : IDisposable
    {
        string SnapshotName { get; }

        bool SnapshotExists { get; }

        void Write(string domainControllerName);

        void Commit();

        void Undo();
    }
}
