using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.AzureApi.GraphAPI.Models;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph.MsGraphDataModel
{
    // https://docs.microsoft.com/ru-ru/graph/api/resources/application?view=graph-rest-1.0
    [DataContract]
    public class MsGraphApplication : MsGraphObject, IGraphApplication
    {        
        /// <summary>
        /// The parameterless constructor is not run by DataContractSerializer, which creates
        /// instances without calling constructors, so these defaults apply only to objects built in
        /// code; a deserialized instance keeps whatever the payload held.
        /// </summary>
        public MsGraphApplication() : base()
        {
            // ObjectType is set after the base constructor so that this value wins over anything
            // the base assigns.
            ObjectType = @"Application";
            // signInAudience has a private setter, so this constructor and deserialization are the
            // only ways it gets a value; since it is never null here, it is always emitted when a
            // code-built instance is serialized.
            signInAudience = "AzureADandPersonalMicrosoftAccount";
        }

        /// <summary>
        /// Same defaults as the parameterless constructor, plus a display name; both must be kept
        /// in step if either default changes.
        /// </summary>
        public MsGraphApplication(string displayName) : base()
        {
            // A null displayName is accepted and, with EmitDefaultValue = false, is left out of
            // the serialized output rather than sent as null.
            this.displayName = displayName;
            ObjectType = @"Application";
            signInAudience = "AzureADandPersonalMicrosoftAccount";
        }

        /// <summary>
        /// Path segment for application objects; the leading and trailing slashes are part of the
        /// value, so callers that join paths must not add their own.
        /// </summary>
        public override string RelativePath => "/applications/";

        #region properties

        /// <summary>
        /// Customizes how this application is represented in the Microsoft Azure portal and in the My Apps page
        /// </summary>
        public List<string> addIns { get; private set; }

        /// <summary>
        /// Specifies API-related settings for the Microsoft Graph service
        /// </summary>
        public object api { get; private set; }

        /// <summary>
        /// The unique ID for the application that is assigned by Azure Active Directory
        /// </summary>
        [DataMember(Name = "appId", IsRequired = false, EmitDefaultValue = false)]
        public string appId { get; private set; }

        /// <summary>
        /// Unique identifier of the applicationTemplate
        /// </summary>
        [DataMember(Name = "applicationTemplateId", IsRequired = false, EmitDefaultValue = false)]
        public string applicationTemplateId { get; private set; }

        /// <summary>
        /// The collection of roles defined for the application
        /// </summary>
        [DataMember(Name = "appRoles", IsRequired = false, EmitDefaultValue = false)]
        public List<AppRole> appRoles { get; set; }

        /// <summary>
        /// Date and time when this object was created
        /// </summary>
        [DataMember(Name = "createdDateTime", IsRequired = false, EmitDefaultValue = false)]
        public string createdDateTime { get; private set; }

        /// <summary>
        /// Date and time when this object was deleted
        /// </summary>
        [DataMember(Name = "deletedDateTime", IsRequired = false, EmitDefaultValue = false)]
        public string deletedDateTime { get; private set; }

        /// <summary>
        /// Not nullable. First published value is null, second published value is DisabledDueToViolationOfServicesAgreement
        /// </summary>
        [DataMember(Name = "disabledByMicrosoftStatus", IsRequired = false, EmitDefaultValue = false)]
        public string disabledByMicrosoftStatus { get; private set; }
        
        /// <summary>
        /// The display name for the application
        /// </summary>
        [DataMember(Name = "displayName", IsRequired = false, EmitDefaultValue = false)]
        public string displayName { get; set; }

        /// <summary>
        /// Configures the groups claim issued in a user or OAuth 2.0 access token that the application expects
        /// </summary>
        [DataMember(Name = "groupMembershipClaims", IsRequired = false, EmitDefaultValue = false)]
        public string groupMembershipClaims { get; set; }

        /// <summary>
        /// Identifier URI(s)
        /// Unique URI for the application
        /// </summary>
        [DataMember(Name = "identifierUris", IsRequired = false, EmitDefaultValue = false)]
        public List<string> identifierUris { get; set; }

        /// <summary>
        /// Basic profile information of the application such as app's marketing, support, terms of service and privacy statement URLs
        /// </summary>
        [DataMember(Name = "info", IsRequired = false, EmitDefaultValue = false)]
        public object info { get; private set; }

        /// <summary>
        /// Specifies whether this application supports device authentication without a user
        /// If a user is already signed in to the device, they are still authenticated if this property is set to true
        /// </summary>
        [DataMember(Name = "isDeviceOnlyAuthSupported", IsRequired = false, EmitDefaultValue = false)]
        public bool? isDeviceOnlyAuthSupported { get; private set; }

        /// <summary>
        /// Specifies the fallback application type as public client, such as an installed application running on a mobile device
        /// </summary>
        [DataMember(Name = "isFallbackPublicClient", IsRequired = false, EmitDefaultValue = false)]
        public bool? isFallbackPublicClient { get; set; }

        /// <summary>
        /// The collection of key credentials associated with the application.Not nullable
        /// </summary>
        [DataMember(Name = "keyCredentials", IsRequired = false, EmitDefaultValue = false)]
        public List<MsGraphKeyCredential> keyCredentials { get; set; }

        /// <summary>
        /// The main logo for the application. Not nullable
        /// </summary>
        public object logo { get; private set; }

        /// <summary>
        /// Notes relevant for the management of the application
        /// </summary>
        [DataMember(Name = "notes", IsRequired = false, EmitDefaultValue = false)]
        public string notes { get; private set; }

        /// <summary>
        /// Specifies whether, as part of OAuth 2.0 token requests, Azure AD allows POST requests, as opposed to GET requests
        /// </summary>
        [DataMember(Name = "oauth2RequiredPostResponse", IsRequired = false, EmitDefaultValue = false)]
        public bool? oauth2RequiredPostResponse { get; set; }

        /// <summary>
        /// Application developers can configure optional claims in their Azure AD applications to specify the claims that are sent to their application by the Microsoft security token service
        /// </summary>
        public object optionalClaims { get; private set; }
        
        /// <summary>
        /// Specifies parental control settings for an application
        /// </summary>
        public object parentalControlSettings { get; private set; }

        /// <summary>
        /// The collection of password credentials associated with the application.Not nullable
        /// </summary>
        [DataMember(Name = "passwordCredentials", IsRequired = false, EmitDefaultValue = false)]
        public List<MsGraphPasswordCredential> passwordCredentials { get; set; }

        /// <summary>
        /// Specifies settings for installed clients such as desktop or mobile devices
        /// </summary>
        [DataMember(Name = "publicClient", IsRequired = false, EmitDefaultValue = false)]
        public MsGraphPublicClientApplication publicClient { get; set; }

        /// <summary>
        /// The verified publisher domain for the application
        /// </summary>
        [DataMember(Name = "publisherDomain", IsRequired = false, EmitDefaultValue = false)]
        public string publisherDomain { get; private set; }

        /// <summary>
        /// Specifies the resources that the application needs to access and the set of OAuth permission scopes and application roles that it needs under each of those resources
        /// </summary>
        [DataMember(Name = "requiredResourceAccess", IsRequired = false, EmitDefaultValue = false)]
        public List<MsGraphRequiredResourceAccess> requiredResourceAccess { get; set; }

        /// <summary>
        /// Specifies the Microsoft accounts that are supported for the current application. The possible values include 'None'
        /// </summary>
        [DataMember(Name = "signInAudience", IsRequired = false, EmitDefaultValue = false)]
        public string signInAudience { get; private set; }

        /// <summary>
        /// Specifies settings related to single-page applications, including sign out URLs and redirect URIs for authorization codes and access tokens
        /// </summary>
        public object spa { get; private set; }

        /// <summary>
        /// Custom strings that can be used to categorize and identify the application
        /// </summary>
        [DataMember(Name = "tags", IsRequired = false, EmitDefaultValue = false)]
        public List<string> tags { get; private set; }

        /// <summary>
        /// Specifies the keyId of a public key from the keyCredentials collection
        /// </summary>
        [DataMember(Name = "tokenEncryptionKeyId", IsRequired = false, EmitDefaultValue = false)]
        public string tokenEncryptionKeyId { get; private set; }

        /// <summary>
        /// Specifies whether an application is a publisher-verified application
        /// </summary>
        public object verifiedPublisher { get; private set; }

        /// <summary>
        /// Specifies settings for a web application
        /// </summary>
        public object web { get; private set; }
        #endregion

        /// <summary>
        /// Always false, whatever isFallbackPublicClient or publicClient hold; callers cannot use
        /// this to tell public client registrations apart.
        /// </summary>
        public bool IsNativeClient()
        {
            return false;
        }
    }
}
