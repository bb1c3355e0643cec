// Written from its callers (120, 122, 141, 145): the user-agent pattern types of
// Ellavan.Spa.Common.UserAgent, missing from the tree.
namespace Ellavan.Spa.Common.UserAgent
{
    /// <summary>An application named from a user agent, with its version.</summary>
    public class UserAgentApplication
    {
        public UserAgentApplication(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; }

        public string Version { get; }
    }

    /// <summary>A pattern that user agents of one application match.</summary>
    public class UserAgentApplicationPattern
    {
        public UserAgentApplicationPattern(UserAgentApplication application, string pattern)
        {
            Application = application;
            Pattern = pattern;
        }

        public UserAgentApplication Application { get; }

        public string Pattern { get; }
    }
}
