using System.Collections.ObjectModel;

namespace Ellavan.Common.EffectiveAccess
{
    /// <summary>
    /// <see cref="T:Ellavan.Common.EffectiveAccess.EffectiveAccessRequest" /> represents a collection of object types for which
    /// effective access rights will be evaluated.
    /// </summary>
    public class EffectiveAccessRequest
    {
        private readonly global::System.Collections.ObjectModel.Collection<global::Ellavan.Common.EffectiveAccess.ObjectType> entries = new global::System.Collections.ObjectModel.Collection<global::Ellavan.Common.EffectiveAccess.ObjectType>();

        /// <summary>
        /// Gets the collection of object types for which effective access rights will be evaluated.
        /// </summary>
        public global::System.Collections.ObjectModel.Collection<global::Ellavan.Common.EffectiveAccess.ObjectType> Entries
        {
            get
            {
                return this.entries;
            }
        }
    }
}
