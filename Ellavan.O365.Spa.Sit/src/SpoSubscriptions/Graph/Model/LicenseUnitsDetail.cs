/*
 * Holds the JSON fields "enabled", "suspended" and "warning" as a data contract for license unit
 * counts. The setters are protected, so outside code reads values that only deserialization or a
 * subclass can set.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.SpoSubscriptions.Graph.Model
{
    [DataContract]
    public class LicenseUnitsDetail
    {
        #region Public Properties

        [DataMember(Name = "enabled")]
        public string Enabled { get; protected set; }

        [DataMember(Name = "suspended")]
        public int Suspended { get; protected set; }

        [DataMember(Name = "warning")]
        public int Warning { get; protected set; }

        #endregion Public Properties
    }
}
