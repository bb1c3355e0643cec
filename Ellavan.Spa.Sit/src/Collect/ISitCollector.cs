/*
 * Disposable collector exposing a single Collect operation that takes no arguments and returns
 * nothing.
 */
using System;

namespace Ellavan.Spa.Sit.Collect
{   
    public interface ISitCollector : IDisposable
    {        
        void Collect();
    }           
}
