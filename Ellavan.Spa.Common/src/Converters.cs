// Written from its callers (120 ManagedObjectConfiguration, 126): the converters of
// Ellavan.Spa.Common.Converter, the fork of Ellavan.Common.Sit.Converter (055).
using System;
using System.Text.RegularExpressions;
using Ellavan.Common.Sit.Converter;
using Ellavan.Spa.Common.UserAgent;

namespace Ellavan.Spa.Common.Converter
{
    /// <summary>055's FunctionConverter under the name this fork gives it.</summary>
    public class ConverterFunction<TIn, TOut> : FunctionConverter<TIn, TOut>
    {
        public ConverterFunction(Func<TIn, TOut> function)
            : base(function)
        {
        }
    }

    /// <summary>
    /// Turns a line of the user agent patterns file, "application name;pattern", into a pattern
    /// whose text is a regular expression matching the whole user agent, case ignored: '*' stands
    /// for any text and "{version}" captures the application's version (the group "application").
    /// A line without a name or a pattern gives null, which the loader leaves out.
    /// </summary>
    public class PatternToRegExConverter : IConverter<string, UserAgentApplicationPattern>
    {
        private const char Separator = ';';
        private const string VersionPlaceholder = "{version}";

        public UserAgentApplicationPattern Convert(string instance)
        {
            if (instance == null)
                return null;
            var index = instance.IndexOf(Separator);
            if (index <= 0)
                return null;
            var name = instance.Substring(0, index).Trim();
            var pattern = instance.Substring(index + 1).Trim();
            if (name.Length == 0 || pattern.Length == 0)
                return null;
            var regex = Regex.Escape(pattern)
                .Replace(Regex.Escape(VersionPlaceholder), "(?<application>[^\\s;)]*)")
                .Replace(@"\*", ".*");
            return new UserAgentApplicationPattern(new UserAgentApplication(name, string.Empty), "(?i)^" + regex + "$");
        }
    }
}
