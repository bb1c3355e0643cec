/*
 * Holds a value with the long position it was found at; both stay settable after construction.
 */
namespace Ellavan.Common.Services
{
    public class PositionValueContainer<TValue>
    {
        public TValue Value { get; set; }
        public long Position { get; set; }

        public PositionValueContainer(TValue value, long position)
        {
            Value = value;
            Position = position;
        }
    }
}
