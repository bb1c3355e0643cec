/*
 * Holds tenant-wide sharing settings as read from JSON: the root site address, sharing capability
 * codes, claim visibility flags, allow lists and domain lists. Several properties have the same
 * names and types as in JsonSiteProperty, such as SharingCapability, SharingAllowedDomainList,
 * SharingBlockedDomainList and SharingDomainRestrictionMode.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
  [DataContract]
  internal class JsonTenant : JsonIdentityObject
  {
    private String guestSharingGroupAllowListInTenant;
    [DataMember]
    public String GuestSharingGroupAllowListInTenant
    {
      get
      {
        return guestSharingGroupAllowListInTenant;
      }
      set
      {
        guestSharingGroupAllowListInTenant = value;
      }
    }
    private Uri rootSiteUrl;
    [DataMember]
    public Uri RootSiteUrl
    {
      get
      {
        return rootSiteUrl;
      }
      set
      {
        rootSiteUrl = value;
      }
    }
    /// <summary>
    /// The backing field is odbSharingCapability, but the serializer binds by property name, so the
    /// JSON key is ODBSharingCapability. Its casing must match the payload.
    /// </summary>
    private long odbSharingCapability;
    [DataMember]
    public long ODBSharingCapability
    {
      get
      {
        return odbSharingCapability;
      }
      set
      {
        odbSharingCapability = value;
      }
    }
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
    /// <summary>
    /// Flags missing from the payload read as false, so an absent claim flag and an explicit false
    /// look the same.
    /// </summary>
    private bool showAllUsersClaim;
    [DataMember]
    public bool ShowAllUsersClaim
    {
      get
      {
        return showAllUsersClaim;
      }
      set
      {
        showAllUsersClaim = value;
      }
    }
    private bool showEveryoneClaim;
    [DataMember]
    public bool ShowEveryoneClaim
    {
      get
      {
        return showEveryoneClaim;
      }
      set
      {
        showEveryoneClaim = value;
      }
    }
    /// <summary>
    /// Allow lists are single strings, kept unsplit as sent.
    /// </summary>
    private String whoCanShareAllowListInTenant;
    [DataMember]
    public String WhoCanShareAllowListInTenant
    {
      get
      {
        return whoCanShareAllowListInTenant;
      }
      set
      {
        whoCanShareAllowListInTenant = value;
      }
    }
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
    /// <summary>
    /// Read as a raw long code; it is 0 when the key is absent.
    /// </summary>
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
