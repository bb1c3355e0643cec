/*
 * Extends the site property collection with two paging values: a nullable numeric start index and
 * a start index kept as text.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
  [DataContract]
  internal class JsonSiteProperties : JsonCollection<JsonSiteProperty>
  {
    /// <summary>
    /// Nullable, so an absent or null start index stays null instead of becoming 0.
    /// </summary>
    private long? nextStartIndex;
    [DataMember]
    public long? NextStartIndex
    {
      get
      {
        return nextStartIndex;
      }
      set
      {
        nextStartIndex = value;
      }
    }
    private String nextStartIndexFromSharePoint;
    [DataMember]
    public String NextStartIndexFromSharePoint
    {
      get
      {
        return nextStartIndexFromSharePoint;
      }
      set
      {
        nextStartIndexFromSharePoint = value;
      }
    }
  }
}
