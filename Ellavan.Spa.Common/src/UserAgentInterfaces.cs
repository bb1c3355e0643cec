// Written from its callers (120, 122, 145): the user-agent processor that a collection job hands the
// tenant's user-agent patterns to (145's UserAgentProcessorBase implements it).
using System.Collections.Generic;

namespace Ellavan.Spa.Common.UserAgent.Interfaces
{
    public interface IUserAgentProcessor<T>
    {
        void SetPatterns(IReadOnlyCollection<UserAgentApplicationPattern> patterns);

        /// <summary>The application the user agent names (120 SharePointActivityRecordVisitor; 145 implements it).</summary>
        UserAgentApplication Process(T data);
    }
}
