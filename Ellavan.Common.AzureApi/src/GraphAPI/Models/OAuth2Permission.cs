/*
 * Data contract for one permission entry that Application lists in oauth2Permissions; it holds
 * consent texts, an id, a type, a value and an enabled flag, all passed through without checks or
 * conversion.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphAPI.Models {
  /// <summary>
  /// Schema of an OAuth2Permission object in AzureAD
  /// </summary>
  [DataContract]
  public class OAuth2Permission {
    private string _adminConsentDescription;
    private string _adminConsentDisplayName;
    private string _id;
    private bool _isEnabled;
    private string _type;
    private string _userConsentDescription;
    private string _userConsentDisplayName;
    private string _value;

    [DataMember(IsRequired = false)]
    public string adminConsentDescription {
      get { return _adminConsentDescription; }
      set { _adminConsentDescription = value; }
    }

    [DataMember(IsRequired = false)]
    public string adminConsentDisplayName {
      get { return _adminConsentDisplayName; }
      set { _adminConsentDisplayName = value; }
    }

    /// <summary>
    /// Required member: deserializing data without id fails with a SerializationException, while
    /// every other member may be missing.
    /// </summary>
    [DataMember(IsRequired = true)]
    public string id {
      get { return _id; }
      set { _id = value; }
    }

    /// <summary>
    /// A plain bool rather than bool?, so a missing isEnabled reads as false and absent cannot be
    /// told apart from disabled.
    /// </summary>
    [DataMember(IsRequired = false)]
    public bool isEnabled {
      get { return _isEnabled; }
      set { _isEnabled = value; }
    }

    [DataMember(IsRequired = false)]
    public string type {
      get { return _type; }
      set { _type = value; }
    }

    [DataMember(IsRequired = false)]
    public string userConsentDescription {
      get { return _userConsentDescription; }
      set { _userConsentDescription = value; }
    }

    [DataMember(IsRequired = false)]
    public string userConsentDisplayName {
      get { return _userConsentDisplayName; }
      set { _userConsentDisplayName = value; }
    }

    [DataMember(IsRequired = false)]
    public string value {
      // Here value is the setter's parameter, which hides the property of the same name.
      get { return _value; }
      set { _value = value; }
    }
  }
}
