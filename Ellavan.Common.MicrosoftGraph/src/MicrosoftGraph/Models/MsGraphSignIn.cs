// Added: missing from the tree; written from its callers (102's PageSignInGetter and
// MsGraphSignInConverter): a sign-in record as Microsoft Graph lists it (auditLogs/signIns).
namespace Ellavan.Common.MicrosoftGraph.Models
{
    using System.Runtime.Serialization;
    using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

    [DataContract]
    public class MsGraphSignIn : MsGraphObject
    {
        public override string RelativePath => "auditLogs/signIns";

        [DataMember(Name = "createdDateTime")]
        public string CreatedDateTime { get; set; }

        [DataMember(Name = "userDisplayName")]
        public string UserDisplayName { get; set; }

        [DataMember(Name = "userPrincipalName")]
        public string UserPrincipalName { get; set; }

        [DataMember(Name = "userId")]
        public string UserId { get; set; }

        [DataMember(Name = "appId")]
        public string AppId { get; set; }

        [DataMember(Name = "appDisplayName")]
        public string AppDisplayName { get; set; }

        [DataMember(Name = "ipAddress")]
        public string IpAddress { get; set; }

        [DataMember(Name = "authenticationRequirement")]
        public string AuthenticationRequirement { get; set; }

        [DataMember(Name = "status")]
        public SignInStatus Status { get; set; }

        [DataMember(Name = "deviceDetail")]
        public DeviceDetail DeviceDetail { get; set; }

        [DataMember(Name = "location")]
        public Location Location { get; set; }
    }

    /// <summary>
    /// The outcome of a sign-in: 0 for success, else the error code and its reason.
    /// </summary>
    [DataContract]
    public class SignInStatus
    {
        [DataMember(Name = "errorCode")]
        public int? ErrorCode { get; set; }

        [DataMember(Name = "failureReason")]
        public string FailureReason { get; set; }

        [DataMember(Name = "additionalDetails")]
        public string AdditionalDetails { get; set; }
    }
}
