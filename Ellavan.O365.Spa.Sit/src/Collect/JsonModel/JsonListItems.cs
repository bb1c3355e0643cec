/*
 * Extends the item collection with the paging position sent alongside a page;
 * ListItemCollectionPosition is null when the payload omits that key or gives null.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
  [DataContract]
  internal class JsonListItems : JsonCollection<JsonListItem>
  {
    private JsonListItemCollectionPosition listItemCollectionPosition;
    [DataMember]
    public JsonListItemCollectionPosition ListItemCollectionPosition
    {
      get
      {
        return listItemCollectionPosition;
      }
      set
      {
        listItemCollectionPosition = value;
      }
    }
  }
}
