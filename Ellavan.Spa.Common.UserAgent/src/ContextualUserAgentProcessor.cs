/*
 * Turns a user-agent string into an application name and version. It first tries a parser built
 * from the current patterns. When that parser is absent or finds nothing, it falls back to the
 * processor chain inherited from UserAgentProcessorBase. Until SetPatterns runs, every non-empty
 * input goes straight to the chain.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.UserAgent;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using System.Collections.Generic;

internal sealed class ContextualUserAgentProcessor : UserAgentProcessorBase
{
    private readonly IContextCreationPolicy<IUserAgentParser<string, UserAgentApplication>, IReadOnlyCollection<UserAgentApplicationPattern>> _creationPolicy;
    /// <summary>
    /// Null until SetPatterns runs.
    /// </summary>
    private IUserAgentParser<string, UserAgentApplication> _regexUserAgentParser;
    public ContextualUserAgentProcessor(IContextCreationPolicy<IUserAgentParser<string, UserAgentApplication>, IReadOnlyCollection<UserAgentApplicationPattern>> creationPolicy)
    {
        _creationPolicy = Throw.IfNullElseReturn(creationPolicy, nameof(creationPolicy));
        creationPolicy.Create(new List<UserAgentApplicationPattern>());
    }

    public override UserAgentApplication Process(string data)
    {
        if (!IsInputPresent(data)) 
        {
            // Empty or null input gives an empty name and version here, while the base would use
            // the input itself as the name.
            return new UserAgentApplication(string.Empty, string.Empty);
        }
        if (_regexUserAgentParser != null)
        {
            if (_regexUserAgentParser.TryParse(data, out var userAgent))
            {
                return userAgent;
            }
        }
        return base.Process(data);
    }

    public override void SetPatterns(IReadOnlyCollection<UserAgentApplicationPattern> patterns)
    {
        // Each call replaces the previous parser outright, so only the latest pattern set is
        // consulted.
        _regexUserAgentParser = _creationPolicy.Create(patterns);
    }
}
