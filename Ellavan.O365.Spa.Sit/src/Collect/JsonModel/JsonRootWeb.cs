/*
 * Models a site's top-level web: its Id as a string rather than a number, its title, and the users
 * of the site, each bound by property name.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
  [DataContract]
  internal class JsonRootWeb : JsonIdentityObject
  {
    private String id;
    [DataMember]
    public String Id
    {
      get
      {
        return id;
      }
      set
      {
        id = value;
      }
    }
    private String title;
    [DataMember]
    public String Title
    {
      get
      {
        return title;
      }
      set
      {
        title = value;
      }
    }
    /// <summary>
    /// Null when the payload has no SiteUsers key.
    /// </summary>
    private JsonCollection<JsonUser> siteUsers;
    [DataMember]
    public JsonCollection<JsonUser> SiteUsers
    {
      get
      {
        return siteUsers;
      }
      set
      {
        siteUsers = value;
      }
    }
  }
}
