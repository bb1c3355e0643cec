/*
 * Contract for a handler that is given one configuration object per Process call.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfObjectHandler
    {
        void Process(IConfRepObject confObject);
    }
}
