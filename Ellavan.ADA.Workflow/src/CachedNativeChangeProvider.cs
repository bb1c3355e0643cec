/*
 * Wraps another INativeChangeProvider so its changes are fetched once and the same list is
 * returned on later calls.
 */
using System.Collections.Generic;

using Ellavan.ADA.Common;
using Ellavan.ADA.Workflow;

internal sealed class CachedNativeChangeProvider : INativeChangeProvider
{
    private IList<ADChangeElem> cachedChanges;
    private INativeChangeProvider innerProvider;

    public CachedNativeChangeProvider(INativeChangeProvider nativeChangeProvider)
    {
        this.innerProvider = nativeChangeProvider;
    }

    public IList<ADChangeElem> GetNativeChanges()
    {
        // A null inner result is not cached, so the next call fetches it again.
        if (this.cachedChanges == null)
        {
            this.cachedChanges = this.innerProvider.GetNativeChanges();
        }

        // Every caller gets the same list instance, so changes one caller makes to it are seen by
        // later callers.
        return this.cachedChanges;
    }
}
