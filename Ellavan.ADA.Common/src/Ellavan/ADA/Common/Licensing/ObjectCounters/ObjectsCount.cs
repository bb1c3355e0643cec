/*
 * Mutable tally for one ObjectType, starting at zero; counters raise Count as they process
 * objects.
 */
namespace Ellavan.ADA.Common.Licensing.ObjectCounters
{
    public class ObjectsCount : IObjectsCount
    {
        public ObjectsCount(ObjectType objectType)
        {
            Count = 0;
            ObjectType = objectType;
        }

        public int Count { get; set; }

        public ObjectType ObjectType { get; private set; }
    }
}
