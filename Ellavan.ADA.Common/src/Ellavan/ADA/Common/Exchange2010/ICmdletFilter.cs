/*
 * Predicate returns whether a given AALResult._Event passes this filter.
 */
namespace Ellavan.ADA.Common.Exchange2010
{
    public interface ICmdletFilter
    {
        bool Predicate(AALResult._Event aalEvent);
    }
}
