using System.Collections.Generic;
using Ellavan.Common.Services.Text;

namespace Ellavan.Auditing.Services.Lists
{
    /// <summary>
    /// Missing from the tree; written from its caller (102's DiffQueryToExchangeAuditLogMatcher,
    /// which asks whether a change key and an audit log key stand for the same operation).
    /// </summary>
    public interface IEqualityContainer
    {
        bool Equals(string key, string otherKey);
    }

    /// <summary>
    /// "key;otherKey" rows of a list file; a key may stand on several rows. Both sides may hold
    /// '*' wildcards; case is ignored.
    /// </summary>
    internal sealed class EqualityContainer : IEqualityContainer
    {
        private readonly IList<KeyValuePair<string, string>> pairs;

        public EqualityContainer(IList<KeyValuePair<string, string>> pairs)
        {
            this.pairs = pairs;
        }

        public bool Equals(string key, string otherKey)
        {
            foreach (var pair in pairs)
            {
                if (RegExHelper.IsInWildcards(key, pair.Key) && RegExHelper.IsInWildcards(otherKey, pair.Value))
                    return true;
            }
            return false;
        }
    }

    public static class EqualityContainerLoader
    {
        /// <summary>
        /// The list is looked up beside the executing module (a full path is taken as it is); a
        /// missing file gives a container where nothing is equal.
        /// </summary>
        public static IEqualityContainer LoadEqualityContainer(string fileName)
        {
            return new EqualityContainer(ListsUtils.ReadListRows(ListsUtils.GetFilePathByExecModule(fileName)));
        }
    }
}
