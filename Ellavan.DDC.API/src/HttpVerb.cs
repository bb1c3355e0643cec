/*
 * Holds the HTTP method strings handed to the requestor; the update entry maps to PUT.
 */
namespace Ellavan.DDC.API
{
    public class HttpVerb
    {
        public static string PostMethod = "POST";
        public static string UpdateMethod = "PUT";
        public static string GetMethod = "GET";
        public static string DeleteMethod = "DELETE";
    }
}
