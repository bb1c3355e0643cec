/*
 * Serialization contract for a conditional access policy result: DataMember names bind camelCase
 * JSON fields to the properties, with grant and session controls held as string arrays and the
 * outcome as free text.
 */
namespace Ellavan.Common.MicrosoftGraph.Models
{
    using System.Runtime.Serialization;
    
    [DataContract]
    public class AppliedConditionalAccessPolicy
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "enforcedGrantControls")]
        public string[] EnforcedGrantControls { get; set; }

        [DataMember(Name = "enforcedSessionControls")]
        public string[] EnforcedSessionControls { get; set; }

        [DataMember(Name = "result")]
        public string Result { get; set; }
    }
}
