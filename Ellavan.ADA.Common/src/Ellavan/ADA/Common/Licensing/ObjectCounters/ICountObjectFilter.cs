/*
 * Decides, through a bool result, whether an ADObject passes the filter.
 */
namespace Ellavan.ADA.Common.Licensing.ObjectCounters
{
    public interface ICountObjectFilter
    {
        bool Filter(ADObject adObject);
    }
}
