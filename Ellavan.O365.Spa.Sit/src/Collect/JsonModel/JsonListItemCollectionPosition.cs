/*
 * Wraps a paging token string; as a JsonTypedObject it also carries the _ObjectType_ key from the
 * payload.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
  [DataContract]
  internal class JsonListItemCollectionPosition : JsonTypedObject
  {
    private String pagingInfo;
    [DataMember]
    public String PagingInfo
    {
      get
      {
        return pagingInfo;
      }
      set
      {
        pagingInfo = value;
      }
    }
  }
}
