/*
 * Serves as a composite key of an object type and a detail name that compares without regard to
 * case. Both parts are lowercased once at construction, so Equals and GetHashCode always agree,
 * whatever casing the caller used.
 */
using System;

namespace Ellavan.O365.AzureAd.EventChangeMatching.DiffQueryMatchingRules
{
    internal class ChangeDetailKey
    {
        private readonly string objectType;
        private readonly string detailName;

        /// <summary>
        /// A null argument throws NullReferenceException from ToLowerInvariant.
        /// </summary>
        internal ChangeDetailKey(string objectType, string detailName)
        {
            this.objectType = objectType.ToLowerInvariant();
            this.detailName = detailName.ToLowerInvariant();
        }

        public string ObjectType => this.objectType;

        public string DetailName => this.detailName;

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            ChangeDetailKey key = obj as ChangeDetailKey;
            if (key == null)
            {
                return false;
            }

            return DetailName.Equals(key.DetailName, StringComparison.OrdinalIgnoreCase) && ObjectType.Equals(key.ObjectType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hashes the stored lowercased strings, so keys that differ only in case, such as
        /// "User"/"Mobile" and "user"/"MOBILE", get equal hashes, as their equality requires.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 7;
            hash = (hash + ObjectType.GetHashCode()) * 7;
            hash = hash + DetailName.GetHashCode();
            return hash;
        }
    }
}
