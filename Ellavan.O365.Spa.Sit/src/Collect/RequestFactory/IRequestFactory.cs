/*
 * Builds a System.Net.WebRequest from a command string.
 */
namespace Ellavan.O365.Spa.Sit.Collect.RequestFactory {
    interface IRequestFactory {
        System.Net.WebRequest CreateRequest(string command);
    }
}
