// Written from its caller (AuditRecordProcessor): the three exclusion lists read together under the
// configuration's lock.
namespace Ellavan.O365.Spa.Core
{
    public sealed class ExclusionSets<TFirst, TSecond, TThird>
    {
        private readonly TFirst first;
        private readonly TSecond second;
        private readonly TThird third;

        public ExclusionSets(TFirst first, TSecond second, TThird third)
        {
            this.first = first;
            this.second = second;
            this.third = third;
        }

        public TFirst GetFirst() => first;

        public TSecond GetSecond() => second;

        public TThird GetThird() => third;
    }
}
