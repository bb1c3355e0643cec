// Written from its caller (170 ServiceHost.GetUserAgentProcessor: new UserAgentProcessorFactory(parser
// factory).Create(), handed to the collection jobs as IUserAgentProcessor<string>): missing from the tree.
using System.Collections.Generic;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Spa.Common.UserAgent.Interfaces;

namespace Ellavan.Spa.Common.UserAgent.Handler
{
    /// <summary>Creates the processor that parses with the tenant's patterns once they are set.</summary>
    public class UserAgentProcessorFactory : ICreationPolicy<IUserAgentProcessor<string>>
    {
        private readonly IContextCreationPolicy<IUserAgentParser<string, UserAgentApplication>, IReadOnlyCollection<UserAgentApplicationPattern>> _parserFactory;

        public UserAgentProcessorFactory(IContextCreationPolicy<IUserAgentParser<string, UserAgentApplication>, IReadOnlyCollection<UserAgentApplicationPattern>> parserFactory)
        {
            _parserFactory = Throw.IfNullElseReturn(parserFactory, nameof(parserFactory));
        }

        public IUserAgentProcessor<string> Create()
        {
            return new ContextualUserAgentProcessor(_parserFactory);
        }
    }
}
