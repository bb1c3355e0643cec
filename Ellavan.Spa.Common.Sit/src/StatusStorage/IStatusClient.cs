/*
 * Declares status entries keyed by a context string: clearing that context, and adding an error or
 * a warning with or without a message.
 */
namespace Ellavan.Spa.Common.Sit.StatusStorage
{
    public interface IStatusClient
    {
        void Clear(string context);

        void AddError(string context);

        void AddWarning(string context);

        void AddError(string context, string message);

        void AddWarning(string context, string message);
    }
}
