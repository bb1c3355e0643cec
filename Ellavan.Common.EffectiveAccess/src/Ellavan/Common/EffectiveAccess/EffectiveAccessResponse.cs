/*
 * Holds an ordered list of per-object-type access results and compares two responses entry by
 * entry.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace Ellavan.Common.EffectiveAccess
{
    public class EffectiveAccessResponse
    {
        private readonly Collection<ObjectTypeEffectiveAccess> entries =
            new Collection<ObjectTypeEffectiveAccess>();

        #region Properties

        public Collection<ObjectTypeEffectiveAccess> Entries
        {
            get { return entries; }
        }

        #endregion Properties

        #region Equality

        public override bool Equals(object obj)
        {
            var response = obj as EffectiveAccessResponse;
            return response != null && Equals(response);
        }

        /// <summary>
        /// Two responses are equal only when they have the same count and the entries at each index
        /// are equal, so the same entries in a different order do not match.
        /// </summary>
        public bool Equals(EffectiveAccessResponse response)
        {
            if (response.Entries.Count != Entries.Count)
                return false;

            for (var i = 0; i < Entries.Count; ++i)
            {
                if (!response.Entries[i].Equals(Entries[i]))
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // XOR-ing the entry hashes ignores order. Equal responses therefore always hash alike,
            // and reordered ones also collide.
            return Entries.Aggregate(0,
                                     (current,
                                      eae) =>
                                     current ^ eae.GetHashCode());
        }

        #endregion Equality
    }
}
