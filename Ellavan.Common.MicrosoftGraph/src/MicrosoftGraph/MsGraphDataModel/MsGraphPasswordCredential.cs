/*
 * Models a password credential as read from or sent to Microsoft Graph, keeping its dates as raw
 * strings and parsing them only on demand.
 */
using System;
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

namespace Ellavan.Common.MicrosoftGraph.MsGraphDataModel
{
    [DataContract]
    public class MsGraphPasswordCredential : MsGraphObject
    {
        [DataMember(Name = "customKeyIdentifier")]
        public string CustomKeyIdentifier { get; set; }

        [DataMember(Name = "startDateTime")]
        public string StartDateTime { get; set; }

        [DataMember(Name = "endDateTime")]
        public string EndDateTime { get; set; }

        [DataMember(Name = "hint")]
        public string Hint { get; set; }

        [DataMember(Name = "keyId")]
        public string KeyId { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "secretText")]
        public string SecretText { get; set; }

        /// <summary>
        /// Parsed on every read with the current culture; a null string gives DateTime.MinValue,
        /// and text that cannot be parsed throws FormatException.
        /// </summary>
        public DateTime StartDate => Convert.ToDateTime(StartDateTime);

        public DateTime EndDate => Convert.ToDateTime(EndDateTime);

        /// <summary>
        /// Sets only the seven members declared here, so inherited MsGraphObject members are not
        /// carried over to the new object.
        /// </summary>
        public MsGraphPasswordCredential ClonePasswordCredential()
        {
            var clone = new MsGraphPasswordCredential
            {
                CustomKeyIdentifier = CustomKeyIdentifier,
                StartDateTime = StartDateTime,
                EndDateTime = EndDateTime,
                KeyId = KeyId,
                Hint = Hint,
                SecretText = SecretText,
                DisplayName = DisplayName
            };

            return clone;
        }
    }
}
