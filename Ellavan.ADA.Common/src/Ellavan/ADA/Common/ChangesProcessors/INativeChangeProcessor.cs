/*
 * Contract processing a list of ADChangeElem items in one call.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.ChangesProcessors
{
    public interface INativeChangeProcessor
    {
        void ProcessChanges(IList<ADChangeElem> changes);
    }
}
