/*
 * Disposable service with explicit Start and Stop calls.
 */
using System;

namespace Ellavan.Common.Sit.Service
{
    public interface IService : IDisposable
    {
        void Start();

        void Stop();
    }
}
