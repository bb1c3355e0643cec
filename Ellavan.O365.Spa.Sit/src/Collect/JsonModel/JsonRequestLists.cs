// Written from its callers (Collector reads an SP.ListCollection reply into it; SiteCollector walks
// its _Child_Items_ as JsonList): a web's list collection.
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
    [DataContract]
    class JsonRequestLists : JsonCollection<JsonList>
    {
    }
}
