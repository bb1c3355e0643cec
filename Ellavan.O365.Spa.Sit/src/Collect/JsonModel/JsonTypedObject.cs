/*
 * Abstract base that gives derived types an _ObjectType_ property, bound to a JSON key spelled
 * exactly _ObjectType_.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
  [DataContract]
  internal abstract class JsonTypedObject
  {
    private String objectType;
    [DataMember]
    public String _ObjectType_
    {
      get
      {
        return objectType;
      }
      set
      {
        objectType = value;
      }
    }
  }
}
