/*
 * Holds one Exchange mailbox's properties as a data contract that extends PSExchangeObject, which
 * supplies Identity. Each DataMember property is a plain get/set over a private field with no
 * validation, so any value, null included, is stored as given. SecurityIdentifier is not a
 * DataMember: it builds a SecurityIdentifier from the Sid string on first read and caches it.
 * ToString puts a resource prefix before the display name, Identity and both GUIDs on one line.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace Ellavan.ADA.ExchangeServer
{
  /// <summary>
  /// Only DataMember properties are serialized, so the secIdentifier cache is not carried across a
  /// round trip and is rebuilt from Sid on the next read.
  /// </summary>
  [DataContract]
  public class PSMailbox : PSExchangeObject
  {
    /// <summary>
    /// Cache for the SecurityIdentifier property; stays null until that getter reads a non-empty
    /// Sid.
    /// </summary>
    private SecurityIdentifier secIdentifier = null;
    private string alias;
    private string displayName;
    private string distinguishedName;
    private string primarySmtpAddress;
    private Guid guid;
    private Guid archiveGuid;
    private Guid externalDirectoryObjectId;
    private Guid exchangeObjectId;
    private bool isAuditEnabled;
    private string[] auditAdmin;
    private string[] auditDelegate;
    private int auditLogAgeLimit;
    private string recipientType;
    private string ownerUPN;
    private string exchangeSecurityDescriptorSddl;
    /// <summary>
    /// Starts as an empty list, so a new instance reports no principals rather than null; the
    /// setter can still replace it with null.
    /// </summary>
    private List<SecurityPrincipal> sendOnBehalfPrincipals = new List<SecurityPrincipal>();
    private string sid;
    private bool isDirSynced;
    private string serializationData;

    public PSMailbox()
    {
    }

    /// <summary>
    /// Name reads and writes the alias field, so the two names refer to one value.
    /// </summary>
    [DataMember]
    public string Name
    {
      get
      {
        return this.alias;
      }
      set
      {
        this.alias = value;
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
    public Guid Guid
    {
      get
      {
        return this.guid;
      }
      set
      {
        this.guid = value;
      }
    }

    [DataMember]
    public Guid ArchiveGuid
    {
      get
      {
        return this.archiveGuid;
      }
      set
      {
        this.archiveGuid = value;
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
    public bool AuditEnabled
    {
      get
      {
        return this.isAuditEnabled;
      }
      set
      {
        this.isAuditEnabled = value;
      }
    }

    [DataMember]
    public string[] AuditAdmin
    {
      get
      {
        return this.auditAdmin;
      }
      set
      {
        this.auditAdmin = value;
      }
    }

    [DataMember]
    public string[] AuditDelegate
    {
      get
      {
        return this.auditDelegate;
      }
      set
      {
        this.auditDelegate = value;
      }
    }

    [DataMember]
    public int AuditLogAgeLimit
    {
      get
      {
        return this.auditLogAgeLimit;
      }
      set
      {
        this.auditLogAgeLimit = value;
      }
    }

    /// <summary>
    /// Type is backed by the recipientType field; only the names differ.
    /// </summary>
    [DataMember]
    public string Type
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
    public string OwnerUPN
    {
      get
      {
        return this.ownerUPN;
      }
      set
      {
        this.ownerUPN = value;
      }
    }

    [DataMember]
    public string ExchangeSecurityDescriptorSddl
    {
      get
      {
        return this.exchangeSecurityDescriptorSddl;
      }
      set
      {
        this.exchangeSecurityDescriptorSddl = value;
      }
    }

    [DataMember]
    public List<SecurityPrincipal> SendOnBehalfPrincipals
    {
      get
      {
        return this.sendOnBehalfPrincipals;
      }
      set
      {
        this.sendOnBehalfPrincipals = value;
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

    [DataMember]
    public string SerializationData
    {
      get
      {
        return this.serializationData;
      }
      set
      {
        this.serializationData = value;
      }
    }

    /// <summary>
    /// With Sid null or empty it returns null and caches nothing, so a later Sid assignment still
    /// takes effect. Once built, the cached value is kept even if Sid changes afterwards. A Sid not
    /// in SID string form makes the SecurityIdentifier constructor throw out of this getter, and
    /// nothing is cached, so the next read tries again.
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
    /// Places the Strings.HyphenDelimited resource before DisplayName, Identity, Guid and
    /// ArchiveGuid joined by " - ". GUIDs use the default hyphenated format. A null DisplayName or
    /// Identity formats as an empty segment.
    /// </summary>
    public override string ToString()
    {
      return Strings.HyphenDelimited + string.Format("{0} - {1} - {2} - {3}", (object) this.DisplayName, (object) this.Identity, (object) this.Guid.ToString(), (object) this.ArchiveGuid.ToString(), (object) this.PrimarySmtpAddress);
    }
  }
}
