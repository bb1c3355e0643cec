/*
 * Declares a writer of warning and error entries at three scopes: common, per container, and per
 * item within a named container.
 */
namespace Ellavan.Common.Sit.Status.EventViewer
{
    public interface ISitEventWriter
    {
        bool AddCommonWarning(string message);

        bool AddCommonError(string message);

        bool AddContainerWarning(string cName, string message);

        bool AddContainerError(string cName, string message);

        bool AddItemWarning(string iName, string cName, string message);

        bool AddItemError(string iName, string cName, string message);
    }
}
