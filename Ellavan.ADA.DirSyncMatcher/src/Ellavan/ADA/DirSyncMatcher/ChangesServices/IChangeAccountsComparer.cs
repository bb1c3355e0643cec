/*
 * Contract that evaluates conditions passed in a Hashtable and returns a boolean result.
 */
using System.Collections;

namespace Ellavan.ADA.DirSyncMatcher.ChangesServices
{
    public interface IChangeAccountsComparer
    {
        bool CompareConditions(Hashtable hastable);
    }
}
