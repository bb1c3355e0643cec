/*
 * Declares a provider that returns native changes as a list of ADChangeElem items.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.Workflow
{
    public interface INativeChangeProvider
    {
        IList<ADChangeElem> GetNativeChanges();
    }
}
