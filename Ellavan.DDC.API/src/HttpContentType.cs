/*
 * Holds the MIME type strings that the requestor sends as both the Accept and Content-Type
 * headers.
 */
namespace Ellavan.DDC.API
{
    public class HttpContentType
    {
        public static string Json = "application/json";
        public static string Xml = "text/xml";
    }
}
