/*
 * Declares collecting the directory objects for a Guid id; implementations must also be
 * disposable.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.MicrosoftGraph
{
    public interface ITreeCollector : IDisposable
    {
        IEnumerable<MsGraphDirectoryObject> Collect(Guid id);
    }
}
