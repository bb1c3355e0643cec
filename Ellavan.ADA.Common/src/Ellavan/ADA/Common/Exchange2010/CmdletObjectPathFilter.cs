/*
 * Event filter that rejects events whose unescaped ObjectModified path appears in the domain's
 * Exchange omit-path list and passes all others.
 */
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class CmdletObjectPathFilter : ICmdletFilter
    {
        IOmitContainer omitPathContainer;

        public CmdletObjectPathFilter(string domainName)
        {
            this.omitPathContainer = new ListContainersLoader(domainName, null).OmitExchangePathContainer();
        }

        public bool Predicate(AALResult._Event aalEvent)
        {
            return (!this.omitPathContainer.Contains(CharacterEscaper.UnescapeString(aalEvent.ObjectModified)));
        }
    }
}
