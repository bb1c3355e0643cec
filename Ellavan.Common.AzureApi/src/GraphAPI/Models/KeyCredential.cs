/*
 * Data contract for one key entry that Application holds in its keyCredentials list. Every member
 * is a string carried as-is, so dates and the key value are neither parsed nor checked here.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphAPI.Models {
  /// <summary>
  /// Schema of a KeyCredential object in AzureAD
  /// </summary>
  [DataContract]
  public class KeyCredential {
    private string _customKeyIdentifier;
    private string _endDate;
    private string _keyId;
    private string _startDate;
    private string _type;
    private string _usage;
    private string _value;

    [DataMember(IsRequired = false)]
    public string customKeyIdentifier {
      get { return _customKeyIdentifier; }
      set { _customKeyIdentifier = value; }
    }

    [DataMember(IsRequired = false)]
    public string endDate {
      get { return _endDate; }
      set { _endDate = value; }
    }

    /// <summary>
    /// Marked required, so DataContractSerializer rejects incoming data that lacks keyId; any other
    /// member may be absent and is then left null.
    /// </summary>
    [DataMember(IsRequired = true)]
    public string keyId {
      get { return _keyId; }
      set { _keyId = value; }
    }

    [DataMember(IsRequired = false)]
    public string startDate {
      get { return _startDate; }
      set { _startDate = value; }
    }

    [DataMember(IsRequired = false)]
    public string type {
      get { return _type; }
      set { _type = value; }
    }

    [DataMember(IsRequired = false)]
    public string usage {
      get { return _usage; }
      set { _usage = value; }
    }

    [DataMember(IsRequired = false)]
    public string value {
      // Inside the setter, value names the incoming argument, not this property, so the field
      // takes the assigned string.
      get { return _value; }
      set { _value = value; }
    }
  }
}
