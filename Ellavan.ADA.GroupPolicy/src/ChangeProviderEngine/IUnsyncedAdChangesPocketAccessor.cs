/*
 * Declares a disposable accessor that reads ADChangeElem items, writes a list of new ones, and
 * commits.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    interface IUnsyncedAdChangesPocketAccessor : IDisposable
    {
        IEnumerable<ADChangeElem> Read();
        void Write(IList<ADChangeElem> newChanges);
        void Commit();
    }
}
