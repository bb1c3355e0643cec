/*
 * Base for a chain of user-agent processors. Each processor may handle the input itself or hand it
 * to the next processor set through SetNextProcessor.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.UserAgent;
using Ellavan.Spa.Common.UserAgent.Interfaces;

internal abstract class UserAgentProcessorBase : IProcessor<string>, IUserAgentProcessor<string>
{
    private IProcessor<string> _next;
    public abstract void SetPatterns(IReadOnlyCollection<UserAgentApplicationPattern> patterns);
    public IProcessor<string> SetNextProcessor(IProcessor<string> processor)
    {
        _next = processor;
        // Returns the argument rather than this, so a.SetNextProcessor(b).SetNextProcessor(c)
        // builds a, then b, then c.
        return processor;
    }
    public virtual UserAgentApplication Process(string data)
    {
        if (!IsInputPresent(data))
        {
            return new UserAgentApplication(data, string.Empty);
        }
        // With no next processor, or one returning null, the input becomes the name with an empty
        // version. For example, "curl/8" gives name "curl/8".
        return _next?.Process(data) ?? new UserAgentApplication(data, string.Empty);
    }
    protected virtual bool IsInputPresent(string data)
    {
        return !string.IsNullOrEmpty(data);
    }
}
