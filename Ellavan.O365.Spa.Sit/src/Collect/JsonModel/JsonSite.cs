/*
 * Models a site as deserialized from JSON: a read-only flag, its address, its features and its
 * root web. One payload therefore yields the site plus nested JsonRootWeb and feature objects.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
  [DataContract]
  internal class JsonSite : JsonIdentityObject
  {
    private bool readOnly;
    [DataMember]
    public bool ReadOnly
    {
      get
      {
        return readOnly;
      }
      set
      {
        readOnly = value;
      }
    }
    /// <summary>
    /// The payload's URL string is read into a Uri object rather than kept as text.
    /// </summary>
    private Uri url;
    [DataMember]
    public Uri Url
    {
      get
      {
        return url;
      }
      set
      {
        url = value;
      }
    }
    private JsonCollection<JsonFeature> features;
    [DataMember]
    public JsonCollection<JsonFeature> Features
    {
      get
      {
        return features;
      }
      set
      {
        features = value;
      }
    }
    private JsonRootWeb rootWeb;
    [DataMember]
    public JsonRootWeb RootWeb
    {
      get
      {
        return rootWeb;
      }
      set
      {
        rootWeb = value;
      }
    }
  }
}
