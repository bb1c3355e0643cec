/*
 * Holds one requested permission as an id and a type, with value equality so that matching entries
 * can be found regardless of letter case.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph.MsGraphDataModel
{
    [DataContract]
    public class MsGraphResourceAccess : IEquatable<MsGraphResourceAccess>
    {
        [DataMember(Name = "id", IsRequired = true, EmitDefaultValue = false)]
        public string Id { get; set; }

        [DataMember(Name = "type", IsRequired = false, EmitDefaultValue = false)]
        public string Type { get; set; }

        /// <summary>
        /// Both fields compare ordinally, ignoring case, and two null values count as equal, so
        /// "Scope" matches "scope".
        /// </summary>
        public bool Equals(MsGraphResourceAccess other)
        {
            return other != null
                && string.Equals(Id, other.Id, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Type, other.Type, StringComparison.OrdinalIgnoreCase);
        }
    }
}
