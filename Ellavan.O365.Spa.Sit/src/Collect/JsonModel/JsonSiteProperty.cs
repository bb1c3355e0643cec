/*
 * Holds the sharing and state settings of one site as read from JSON. It pairs identity values
 * (title and URL) with numeric sharing codes, a lock state string, storage usage, and the allowed
 * and blocked domain lists.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
  [DataContract]
  internal class JsonSiteProperty : JsonIdentityObject
  {
    /// <summary>
    /// Kept as the int code exactly as sent; the model gives its values no meaning.
    /// </summary>
    private int denyAddAndCustomizePages;
    [DataMember]
    public int DenyAddAndCustomizePages
    {
      get
      {
        return denyAddAndCustomizePages;
      }
      set
      {
        denyAddAndCustomizePages = value;
      }
    }
    private String lockState;
    [DataMember]
    public String LockState
    {
      get
      {
        return lockState;
      }
      set
      {
        lockState = value;
      }
    }
    /// <summary>
    /// Sharing codes are stored as raw longs; an absent key reads as 0, the same as an explicit 0.
    /// </summary>
    private long sharingCapability;
    [DataMember]
    public long SharingCapability
    {
      get
      {
        return sharingCapability;
      }
      set
      {
        sharingCapability = value;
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
    /// <summary>
    /// Stored as a long, so counts above the int range still fit.
    /// </summary>
    private long storageUsage;
    [DataMember]
    public long StorageUsage
    {
      get
      {
        return storageUsage;
      }
      set
      {
        storageUsage = value;
      }
    }
    /// <summary>
    /// Each domain list is one string as sent; the model does not split it into separate domains.
    /// </summary>
    private String sharingAllowedDomainList;
    [DataMember]
    public String SharingAllowedDomainList
    {
      get
      {
        return sharingAllowedDomainList;
      }
      set
      {
        sharingAllowedDomainList = value;
      }
    }
    private String sharingBlockedDomainList;
    [DataMember]
    public String SharingBlockedDomainList
    {
      get
      {
        return sharingBlockedDomainList;
      }
      set
      {
        sharingBlockedDomainList = value;
      }
    }
    private long sharingDomainRestrictionMode;
    [DataMember]
    public long SharingDomainRestrictionMode
    {
      get
      {
        return sharingDomainRestrictionMode;
      }
      set
      {
        sharingDomainRestrictionMode = value;
      }
    }
  }
}
