/*
 * Contract folding bool values one at a time into a Result.
 */
namespace Ellavan.ADA.Common
{
    public interface ILogicOperation
    {
        bool Result { get; }

        void Accumulate(bool value);
    }
}
