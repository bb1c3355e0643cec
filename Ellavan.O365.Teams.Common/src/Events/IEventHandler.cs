/*
 * Contract for a component that processes events and reports a completion code.
 */
namespace Ellavan.O365.Teams.Common.Events
{
    public interface IEventHandler
    {
        CompletionCode HandleEvents();
    }
}
