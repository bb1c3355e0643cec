using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ellavan.Common.AzureApi.GraphApi.Models;

namespace Ellavan.Common.AzureApi.GraphAPI.Models {
  /// <summary>
  /// Schema of Application object in AzureAD
  /// </summary>
  [DataContract]
  public class Application : GraphObject {
    private string _appId;
    private List<AppRole> _appRoles;
    private bool? _availableToOtherTenants;
    private string _displayName;
    private string _errorUrl;
    private string _groupMembershipClaims;
    private string _homepage;
    private List<string> _identifierUris;
    private List<KeyCredential> _keyCredentials;
    private List<Guid> _knownClientApplications;
    private string _logoutUrl;
    /// <summary>
    /// Unlike the nullable flags, these bool fields always serialize a value, false by default,
    /// even when the caller never set them.
    /// </summary>
    private bool _oauth2AllowImplicitFlow;
    private bool _oauth2AllowUrlPathMatching;
    private List<OAuth2Permission> _oauth2Permissions;
    private bool _oauth2RequirePostResponse;
    private List<PasswordCredential> _passwordCredentials;
    private bool? _publicClient;
    private List<string> _replyUrls;
    private List<RequiredResourceAccess> _requiredResourceAccess;
    private string _samlMetadataUrl;

    /// <summary>
    /// Every collection starts empty rather than null, so callers can Add straight away. A
    /// deserialized instance may still carry null lists, because DataContractSerializer does not
    /// run this constructor.
    /// </summary>
    public Application() {
      replyUrls = new List<string>();
      identifierUris = new List<string>();
      appRoles = new List<AppRole>();
      keyCredentials = new List<KeyCredential>();
      availableToOtherTenants = false;
      publicClient = false;
      knownClientApplications = new List<Guid>();
      oauth2Permissions = new List<OAuth2Permission>();
      passwordCredentials = new List<PasswordCredential>();
      requiredResourceAccess = new List<RequiredResourceAccess>();

      // The object type is set here so that each new instance sent to the Graph interface is
      // tagged as an application object.
      ObjectType = Consts.GraphObjectTypes.APPLICATIONOBJECT_TYPE;
    }

    /// <summary>
    /// Native decides publicClient. uniqueUri is added as a reply URL only for native clients and
    /// only when it is non-empty; for web applications it is ignored.
    /// </summary>
    public Application(string displayName, bool Native, string uniqueUri) : this() {
      this.displayName = displayName;
      publicClient = Native;
      if (!String.IsNullOrEmpty(uniqueUri) && Native == true) {
        replyUrls.Add(uniqueUri);
      }
    }

    /// <summary>
    /// This is the path segment used to address application objects on the Graph interface.
    /// </summary>
    public override string RelativePath {
      get {
        return Consts.ApplicationsPath;
      }
    }

    /// <summary>
    /// Application Id, unique for an Application across all tenants.
    /// </summary>
    [DataMember(IsRequired = false)]
    public string appId {
      // The setter is private because the directory assigns this value; it only arrives through
      // deserialization.
      get { return _appId; }
      private set { _appId = value; }
    }

    [DataMember(IsRequired = false)]
    public List<AppRole> appRoles {
      get { return _appRoles; }
      set { _appRoles = value; }
    }

    [DataMember(IsRequired = false)]
    public bool? availableToOtherTenants {
      get { return _availableToOtherTenants; }
      set { _availableToOtherTenants = value; }
    }

    /// <summary>
    /// Display name on Azure Portal
    /// </summary>
    [DataMember(IsRequired = false)]
    public string displayName {
      get { return _displayName; }
      set { _displayName = value; }
    }

    [DataMember(IsRequired = false)]
    public string errorUrl {
      get { return _errorUrl; }
      set { _errorUrl = value; }
    }

    [DataMember(IsRequired = false)]
    public string groupMembershipClaims {
      get { return _groupMembershipClaims; }
      set { _groupMembershipClaims = value; }
    }

    /// <summary>
    /// Token return URL for a web application. This parameter is not valid for a native client application.
    /// </summary>
    [DataMember(IsRequired = false)]
    public string homepage {
      get { return _homepage; }
      set { _homepage = value; }
    }

    [DataMember(IsRequired = false)]
    public List<string> identifierUris {
      get { return _identifierUris; }
      set { _identifierUris = value; }
    }

    /// <summary>
    /// An array of KeyCredential structures specifying certificates associated with an application. The structure is intended to enable multiple active certificates with
    /// roll over and future extensibility for other forms of credentials.
    /// </summary>
    [DataMember(IsRequired = false)]
    public List<KeyCredential> keyCredentials {
      get { return _keyCredentials; }
      set { _keyCredentials = value; }
    }

    [DataMember(IsRequired = false)]
    public List<Guid> knownClientApplications {
      get { return _knownClientApplications; }
      set { _knownClientApplications = value; }
    }

    /// <summary>
    /// Sign out URL for a web application. This parameter is not valid for a native client application.
    /// </summary>
    [DataMember(IsRequired = false)]
    public string logoutUrl {
      get { return _logoutUrl; }
      set { _logoutUrl = value; }
    }

    /// <summary>
    /// Specifies whether the application supports implicit oauth2 access token flow
    /// </summary>
    [DataMember(IsRequired = false)]
    public bool oauth2AllowImplicitFlow {
      get { return _oauth2AllowImplicitFlow; }
      set { _oauth2AllowImplicitFlow = value; }
    }

    /// <summary>
    /// Specifies whether the redirect_uri parameter in flow requests must exactly match the pattern registered for the application or should be fuzzymatched.
    /// </summary>
    [DataMember(IsRequired = false)]
    public bool oauth2AllowUrlPathMatching {
      get { return _oauth2AllowUrlPathMatching; }
      set { _oauth2AllowUrlPathMatching = value; }
    }

    /// <summary>
    /// An array of OAuth2Permission structures that describe the OAuth permissions to be exposed by the API.
    /// </summary>
    [DataMember(IsRequired = false)]
    public List<OAuth2Permission> oauth2Permissions {
      get { return _oauth2Permissions; }
      set { _oauth2Permissions = value; }
    }

    [DataMember(IsRequired = false)]
    public bool oauth2RequirePostResponse {
      get { return _oauth2RequirePostResponse; }
      set { _oauth2RequirePostResponse = value; }
    }

    /// <summary>
    /// An array of PasswordCredential structures specifying the password credentials associated with an application. The structure is intended to enable multiple active
    /// credentials with roll over and future extensibility for other forms of credentials.
    /// </summary>
    [DataMember(IsRequired = false)]
    public List<PasswordCredential> passwordCredentials {
      get { return _passwordCredentials; }
      set { _passwordCredentials = value; }
    }

    /// <summary>
    /// Specifies whether the application is a native client application
    /// </summary>
    [DataMember(IsRequired = false)]
    public bool? publicClient {
      // The setter is private, so the value comes only from the constructors or from
      // deserialization. Read it through IsNativeClient when a plain bool is needed.
      get { return _publicClient; }
      private set { _publicClient = value; }
    }

    /// <summary>
    /// A missing value (null) counts as not native.
    /// </summary>
    public bool IsNativeClient() {
      if (publicClient != null)
        return publicClient.Value;
      else
        return false;
    }

    /// <summary>
    /// A collection of URLs for both replying and signing out of the application.
    /// </summary>
    [DataMember(IsRequired = false)]
    public List<string> replyUrls {
      get { return _replyUrls; }
      set { _replyUrls = value; }
    }

    [DataMember(IsRequired = false)]
    public List<RequiredResourceAccess> requiredResourceAccess {
      get { return _requiredResourceAccess; }
      set { _requiredResourceAccess = value; }
    }

    /// <summary>
    /// URL pointing to a homepage for SAML applications
    /// </summary>
    [DataMember(IsRequired = false)]
    public string samlMetadataUrl {
      get { return _samlMetadataUrl; }
      set { _samlMetadataUrl = value; }
    }
  }
}
