/*
 * Declares a single-method validation contract that item validators implement.
 */
namespace Ellavan.O365.Teams.Collector
{
    public interface IItemValidator
    {
        void Validate();
    }
}
