/*
 * Holds the local storage path as an immutable value whose equality, hash and text all depend on
 * that single path.
 */
using System.Text;

namespace Ellavan.Common.Sit.Sessions.Configuration
{
    public class LocalSessionsConfiguration
    {
        private readonly string _localStoragePath;

        public LocalSessionsConfiguration(string localStoragePath)
        {
            _localStoragePath = localStoragePath;
        }

        public string LocalStoragePath => _localStoragePath;

        public override bool Equals(object obj)
        {
            var other = obj as LocalSessionsConfiguration;
            if (other == null)
            {
                return false;
            }

            return Equals(other);
        }

        protected bool Equals(LocalSessionsConfiguration other)
        {
            // string.Equals is ordinal and case-sensitive, and two null paths count as equal;
            // GetHashCode matches this by hashing a null path to 0.
            return string.Equals(LocalStoragePath, other.LocalStoragePath);
        }

        public override int GetHashCode()
        {
            return LocalStoragePath?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            // For the path data this gives { LocalStoragePath = 'data' }.
            return new StringBuilder("{").Append(" ").Append("LocalStoragePath = ").Append("'").Append(LocalStoragePath).Append("' ")
                .Append('}').ToString();
        }
    }
}
