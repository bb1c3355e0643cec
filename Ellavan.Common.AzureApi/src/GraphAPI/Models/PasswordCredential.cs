/*
 * Data contract for one password entry of Application.passwordCredentials; it keeps its dates as
 * strings on the wire and offers DateTime views of them plus a member-by-member copy.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphAPI.Models {
  /// <summary>
  /// Schema of PasswordCredential in AzureAD
  /// </summary>
  [DataContract]
  public class PasswordCredential {
    private string _customKeyIdentifier;
    private string _endDate;
    private string _startDate;
    private string _keyId;
    private string _value;

    [DataMember(IsRequired = false)]
    public string customKeyIdentifier {
      get { return _customKeyIdentifier; }
      set { _customKeyIdentifier = value; }
    }

    [DataMember(IsRequired = false)]
    public string startDate {
      get { return _startDate; }
      set { _startDate = value; }
    }

    /// <summary>
    /// Not a DataMember, so it is never serialized; Convert.ToDateTime parses with the current
    /// culture, turns a null startDate into DateTime.MinValue and throws FormatException on text it
    /// cannot read.
    /// </summary>
    public DateTime StartDate {
      get { return Convert.ToDateTime(startDate); }
    }

    [DataMember(IsRequired = false)]
    public string endDate {
      get { return _endDate; }
      set { _endDate = value; }
    }

    public DateTime EndDate {
      get { return Convert.ToDateTime(endDate); }
    }

    [DataMember(IsRequired = true)]
    public string keyId {
      get { return _keyId; }
      set { _keyId = value; }
    }

    [DataMember(IsRequired = false)]
    public string value {
      get { return _value; }
      set { _value = value; }
    }

    /// <summary>
    /// Copies all five string members into a new instance; strings are immutable, so the copy
    /// shares nothing that can change under the original.
    /// </summary>
    public PasswordCredential ClonePasswordCredential() {
      PasswordCredential newCredential = new PasswordCredential();
      newCredential.customKeyIdentifier = this.customKeyIdentifier;
      newCredential.startDate = this.startDate;
      newCredential.endDate = this.endDate;
      newCredential.keyId = this.keyId;
      newCredential.value = this.value;

      return newCredential;
    }
  }
}
