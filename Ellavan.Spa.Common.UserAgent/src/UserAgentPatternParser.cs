/*
 * Maps a user-agent string to an application. It checks a cache keyed on the raw string and, on a
 * miss, tries each regex pattern in collection order until one matches. Every successful result,
 * from cache or pattern, is written back to the cache. A failed lookup leaves the cache unchanged.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.UserAgent;
using Ellavan.Spa.Common.UserAgent.Interfaces;

internal sealed class UserAgentPatternParser : IUserAgentParser<string, UserAgentApplication>
{
    private readonly IUserAgentsCache _cache;
    private readonly IReadOnlyCollection<UserAgentApplicationPattern> _patterns;
    public UserAgentPatternParser(IReadOnlyCollection<UserAgentApplicationPattern> patterns, IUserAgentsCache cache)
    {
        _patterns = Throw.IfNullElseReturn(patterns, nameof(patterns));
        _cache = Throw.IfNullElseReturn(cache, nameof(cache));
    }
    /// <summary>
    /// Names the regex group whose captured text becomes the version.
    /// </summary>
    private static readonly string ApplicationGroupName = "application";

    public bool TryParse(string userAgent, out UserAgentApplication application)
    {
        application = null;
        if (TryParseByCache(userAgent, out var app))
        {
            application = app;
            _cache.AddOrUpdate(userAgent, app);
            return true;
        }

        if (TryParseByPatterns(userAgent, out app))
        {
            application = app;
            _cache.AddOrUpdate(userAgent, app);
            return true;
        }

        return false;
    }

    private bool TryParseByCache(string userAgent, out UserAgentApplication application)
    {
        return _cache.TryGetValue(userAgent, out application);
    }

    private bool TryParseByPatterns(string userAgent, out UserAgentApplication application)
    {
        application = null;
        // Null or empty input never matches, so nothing is cached for it.
        if (string.IsNullOrEmpty(userAgent))
        {
            return false;
        }

        // The first matching pattern wins. If two patterns both match, only the earlier one's
        // application name is used. A pattern that is not valid regex syntax makes Regex.Match
        // throw.
        foreach (var pattern in _patterns)
        {
            var match = Regex.Match(userAgent, pattern.Pattern);
            if (match.Success)
            {
                string userAgentVersion = GetUserAgentVersion(match);
                application = new UserAgentApplication(pattern.Application.Name, userAgentVersion);
                return true;
            }
        }

        return false;
    }

    private string GetUserAgentVersion(Match match)
    {
        // When the pattern defines no group with this name, Value is an empty string, so the
        // version comes back empty instead of failing.
        return match.Groups[ApplicationGroupName].Value;
    }
}
