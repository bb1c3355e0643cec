/*
 * Serialization contract for one authentication step, binding camelCase JSON fields to properties.
 * The step time stays a raw string rather than a DateTime, and Succeeded is nullable so an absent
 * value stays distinct from false.
 */
namespace Ellavan.Common.MicrosoftGraph.Models
{
    using System.Runtime.Serialization;
    
    [DataContract]
    public class AuthenticationDetails
    {
        [DataMember(Name = "authenticationStepDateTime")]
        public string AuthenticationStepDateTime { get; set; }

        [DataMember(Name = "authenticationMethod")]
        public string AuthenticationMethod { get; set; }

        [DataMember(Name = "authenticationMethodDetail")]
        public string AuthenticationMethodDetail { get; set; }

        [DataMember(Name = "succeeded")]
        public bool? Succeeded { get; set; }

        [DataMember(Name = "authenticationStepResultDetail")]
        public string AuthenticationStepResultDetail { get; set; }

        [DataMember(Name = "authenticationStepRequirement")]
        public string AuthenticationStepRequirement { get; set; }
    }
}
