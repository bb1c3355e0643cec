/*
 * Holds one recipient permission entry as a data contract, with Identity taken from
 * PSExchangeObject, and is filled by PSRecipientPermissionParser. Each property passes straight
 * through to its field. AccessControlType and AccessRights keep the raw strings from the source
 * rather than enums or flags.
 */
using System.Management.Automation;
using System.Runtime.Serialization;
using Ellavan.Common.Powershell.Extensions;

namespace Ellavan.ADA.ExchangeServer
{
  [DataContract]
  public class PSRecipientPermission : PSExchangeObject
  {
    private string trustee;
    private string accessControlType;
    private string accessRights;
    private bool isInherited;
    private string applyToInheritanceEntityType;
    private bool isValid;
    private string objectState;

    [DataMember]
    public string Trustee
    {
      get
      {
        return this.trustee;
      }
      set
      {
        this.trustee = value;
      }
    }

    [DataMember]
    public string AccessControlType
    {
      get
      {
        return this.accessControlType;
      }
      set
      {
        this.accessControlType = value;
      }
    }

    [DataMember]
    public string AccessRights
    {
      get
      {
        return this.accessRights;
      }
      set
      {
        this.accessRights = value;
      }
    }

    [DataMember]
    public bool IsInherited
    {
      get
      {
        return this.isInherited;
      }
      set
      {
        this.isInherited = value;
      }
    }

    /// <summary>
    /// InheritanceType is backed by the applyToInheritanceEntityType field; only the names differ.
    /// </summary>
    [DataMember]
    public string InheritanceType
    {
      get
      {
        return this.applyToInheritanceEntityType;
      }
      set
      {
        this.applyToInheritanceEntityType = value;
      }
    }

    [DataMember]
    public bool IsValid
    {
      get
      {
        return this.isValid;
      }
      set
      {
        this.isValid = value;
      }
    }

    [DataMember]
    public string ObjectState
    {
      get
      {
        return this.objectState;
      }
      set
      {
        this.objectState = value;
      }
    }
  }
}
