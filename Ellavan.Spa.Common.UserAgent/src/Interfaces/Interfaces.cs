// Written from their callers in this assembly (UserAgentProcessorBase, ContextualUserAgentProcessor,
// UserAgentPatternParser): the processor chain link, the parser and the cache of parsed user agents,
// missing from the tree.
namespace Ellavan.Spa.Common.UserAgent.Interfaces
{
    /// <summary>A link of the user-agent processor chain (UserAgentProcessorBase hands on to the next).</summary>
    public interface IProcessor<T>
    {
        UserAgentApplication Process(T data);
    }

    /// <summary>Names the application of an input; false when it can't.</summary>
    public interface IUserAgentParser<in TInput, TResult>
    {
        bool TryParse(TInput userAgent, out TResult application);
    }

    /// <summary>User agents already parsed, with the application each named.</summary>
    public interface IUserAgentsCache
    {
        bool TryGetValue(string userAgent, out UserAgentApplication application);

        void AddOrUpdate(string userAgent, UserAgentApplication application);
    }
}
