/*
 * Abstract base whose subclasses must each report their own ObjectType.
 */
using Ellavan.SQLA.Sit;

namespace Ellavan.SQLA.Sit.ObjectModel
{
    public abstract class SitObject : IReadOnlySitObject
    {
        public abstract ObjectType ObjectType { get; }
    }
}
