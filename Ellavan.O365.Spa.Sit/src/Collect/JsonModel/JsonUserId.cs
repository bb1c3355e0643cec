/*
 * Holds a pair of strings, NameId and NameIdIssuer, as a data contract that JsonUser nests under
 * both its UserId and AadObjectId members. Either string stays null when it is missing from the
 * input.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
    [DataContract]
    internal class JsonUserId : JsonTypedObject
    {
        private string _nameId;

        private string _nameIdIssuer;

        [DataMember]
        public string NameId
        {
            get
            {
                return _nameId;
            }
            set
            {
                _nameId = value;
            }
        }

        [DataMember]
        public string NameIdIssuer
        {
            get
            {
                return _nameIdIssuer;
            }
            set
            {
                _nameIdIssuer = value;
            }
        }
    }
}
