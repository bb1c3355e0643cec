// Written from its callers (170 ServiceHost.GetUserAgentProcessor; ContextualUserAgentProcessor, which
// creates a parser from each pattern list it is given): missing from the tree.
using System.Collections.Generic;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Spa.Common.UserAgent.Interfaces;

namespace Ellavan.Spa.Common.UserAgent.Parser
{
    /// <summary>
    /// Creates a pattern parser for a pattern list, with a cache of its own: entries parsed with
    /// replaced patterns are not reused.
    /// </summary>
    public class UserAgentApplicationParserFactory
        : IContextCreationPolicy<IUserAgentParser<string, UserAgentApplication>, IReadOnlyCollection<UserAgentApplicationPattern>>
    {
        private readonly ICreationPolicy<IUserAgentsCache> _cacheFactory;

        public UserAgentApplicationParserFactory(ICreationPolicy<IUserAgentsCache> cacheFactory)
        {
            _cacheFactory = Throw.IfNullElseReturn(cacheFactory, nameof(cacheFactory));
        }

        public IUserAgentParser<string, UserAgentApplication> Create(IReadOnlyCollection<UserAgentApplicationPattern> patterns)
        {
            return new UserAgentPatternParser(patterns, _cacheFactory.Create());
        }
    }
}
