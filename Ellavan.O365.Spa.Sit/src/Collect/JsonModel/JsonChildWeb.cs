// Written from its callers (JsonWeb.Webs, JsonObjectConverter): a child site in a web's reply,
// of which only its object identity is read.
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
    [DataContract]
    class JsonChildWeb : JsonIdentityObject
    {
    }
}
