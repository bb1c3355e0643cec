// Lost class of Ellavan.Cancellation, written from its callers (Program, DataCollector): the include and
// omit lists of user names from the configuration node ("UsersOmits", "DbUsersOmits"). The node holds the
// names as the string arrays "Include" and "Exclude"; a name may use * and ? as wildcards, and names
// match without regard to case. An empty include list includes everyone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ellavan.AuditCore;

namespace Ellavan.Cancellation.Settings
{
    internal class OmitList : IDisposable
    {
        private readonly IACNode node;
        private readonly string[] include;
        private readonly string[] exclude;

        internal OmitList(IACNode node)
        {
            this.node = node;
            include = ReadNames(node, "Include");
            exclude = ReadNames(node, "Exclude");
        }

        internal IEnumerable<string> IncludeList() => include;

        internal IEnumerable<string> ExcludeList() => exclude;

        internal bool IsInIncludeList(string name) => include.Length == 0 || include.Any(pattern => Matches(pattern, name));

        internal bool IsOmitListExist() => exclude.Length > 0;

        internal bool IsInOmitList(string name) => exclude.Any(pattern => Matches(pattern, name));

        public void Dispose()
        {
            ((IDisposable)node)?.Dispose();
        }

        private static string[] ReadNames(IACNode node, string attribute)
        {
            if (node == null || !node.AttributeExists(attribute))
            {
                return new string[0];
            }
            return node.GetAttributeMVString(attribute).Where(name => !string.IsNullOrEmpty(name)).ToArray();
        }

        private static bool Matches(string pattern, string name)
        {
            var regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(name ?? string.Empty, regex, RegexOptions.IgnoreCase);
        }
    }
}
