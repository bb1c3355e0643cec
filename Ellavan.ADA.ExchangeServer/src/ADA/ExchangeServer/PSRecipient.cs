/*
 * Holds one Exchange recipient's properties as a data contract that extends PSExchangeObject for
 * Identity, and is the type PSRecipientParser.Parse fills from a PowerShell object. The DataMember
 * properties pass straight through to private fields. Sid and IsDirSynced are set by the parser
 * only when its serialized data yields them, so they can stay null and false. SecurityIdentifier
 * turns Sid into a SecurityIdentifier on first read, and ToShortString renders the name, the IDs
 * and Sid through two resource format strings.
 */
using System;
using System.Management.Automation;
using System.Runtime.Serialization;
using System.Security.Principal;
using Ellavan.Common.Powershell.Extensions;
using Ellavan.Common.Services.Serialization.Deserialized;

namespace Ellavan.ADA.ExchangeServer
{
  [DataContract]
  public class PSRecipient : PSExchangeObject
  {
    /// <summary>
    /// Cache for SecurityIdentifier; null until the getter first reads a non-empty Sid.
    /// </summary>
    private SecurityIdentifier secIdentifier = null;
    private string name;
    private string displayName;
    private string distinguishedName;
    private string samAccountName;
    private string primarySmtpAddress;
    /// <summary>
    /// Id is separate from the base Identity; the parser reads each from its own attribute.
    /// </summary>
    private string id;
    private Guid exchangeObjectId;
    /// <summary>
    /// Guid.Empty when the source attribute was empty, as PSRecipientParser maps it.
    /// </summary>
    private Guid externalDirectoryObjectId;
    private string recipientType;
    private string recipientTypeDetails;
    /// <summary>
    /// SID in string form, set by PSRecipientParser from the deserialized security principal; null
    /// when that data is absent or cannot be read.
    /// </summary>
    private string sid;
    /// <summary>
    /// False both when the source says false and when the value could not be read.
    /// </summary>
    private bool isDirSynced;

    [DataMember]
    public string Name
    {
      get
      {
        return this.name;
      }
      set
      {
        this.name = value;
      }
    }

    [DataMember]
    public string DisplayName
    {
      get
      {
        return this.displayName;
      }
      set
      {
        this.displayName = value;
      }
    }

    [DataMember]
    public string DistinguishedName
    {
      get
      {
        return this.distinguishedName;
      }
      set
      {
        this.distinguishedName = value;
      }
    }

    [DataMember]
    public string SamAccountName
    {
      get
      {
        return this.samAccountName;
      }
      set
      {
        this.samAccountName = value;
      }
    }

    [DataMember]
    public string PrimarySmtpAddress
    {
      get
      {
        return this.primarySmtpAddress;
      }
      set
      {
        this.primarySmtpAddress = value;
      }
    }

    [DataMember]
    public string Id
    {
      get
      {
        return this.id;
      }
      set
      {
        this.id = value;
      }
    }

    [DataMember]
    public Guid ExchangeObjectId
    {
      get
      {
        return this.exchangeObjectId;
      }
      set
      {
        this.exchangeObjectId = value;
      }
    }

    [DataMember]
    public Guid ExternalDirectoryObjectId
    {
      get
      {
        return this.externalDirectoryObjectId;
      }
      set
      {
        this.externalDirectoryObjectId = value;
      }
    }

    [DataMember]
    public string RecipientType
    {
      get
      {
        return this.recipientType;
      }
      set
      {
        this.recipientType = value;
      }
    }

    [DataMember]
    public string RecipientTypeDetails
    {
      get
      {
        return this.recipientTypeDetails;
      }
      set
      {
        this.recipientTypeDetails = value;
      }
    }

    [DataMember]
    public string Sid
    {
      get
      {
        return this.sid;
      }
      set
      {
        this.sid = value;
      }
    }

    [DataMember]
    public bool IsDirSynced
    {
      get
      {
        return this.isDirSynced;
      }
      set
      {
        this.isDirSynced = value;
      }
    }

    /// <summary>
    /// A null or empty Sid returns null without caching. After the first build, later Sid changes
    /// are ignored. A Sid not in SID string form throws from the SecurityIdentifier constructor.
    /// </summary>
    public SecurityIdentifier SecurityIdentifier
    {
      get
      {
        if (this.secIdentifier == (SecurityIdentifier) null && !string.IsNullOrEmpty(this.Sid))
          this.secIdentifier = new SecurityIdentifier(this.Sid);
        return this.secIdentifier;
      }
    }

    /// <summary>
    /// Formats Name and ExchangeObjectId with Strings.RecipientTabDelimited, and
    /// ExternalDirectoryObjectId and Sid with Strings.RecipientOidTabDelimited. It then joins the
    /// two parts with no separator of its own, so any spacing comes from those resources. A null
    /// Sid formats as empty.
    /// </summary>
    public string ToShortString()
    {
      string namePart = string.Format(Strings.RecipientTabDelimited, (object) this.Name, (object) this.ExchangeObjectId);
      string idsPart = string.Format(Strings.RecipientOidTabDelimited, (object) this.ExternalDirectoryObjectId, (object) this.Sid);
      return namePart + idsPart;
    }
  }
}
