/*
 * Holds one user record as a data contract. Each public property marked [DataMember] is read from
 * or written to the serialized form under its own property name. The private backing fields carry
 * no attribute, so they stay out of the contract. The two JsonUserId members nest a further object
 * of that type inside each record.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
    /// <summary>
    /// A data-contract serializer fills this class without running a constructor. Any member absent
    /// from the input keeps its default: zero for the long members, false for the flags, and null
    /// for the strings and the nested objects.
    /// </summary>
    [DataContract]
    internal class JsonUser : JsonIdentityObject
    {
        private long _id;

        /// <summary>
        /// The field drops the Is prefix, but the contract name comes from the property, so the
        /// serialized member is named IsHiddenInUi.
        /// </summary>
        private bool _hiddenInUi;

        private string _loginName;

        private string _title;

        /// <summary>
        /// Kept as the raw number that was read; nothing in this class maps it to named kinds.
        /// </summary>
        private long _principalType;

        private string _email;

        private bool _isEmailAuthenticationGuestUser;

        private bool _isShareByEmailGuestUser;

        private bool _isSiteAdmin;

        /// <summary>
        /// Both this field and _aadObjectId use the JsonUserId type, so each holds its own separate
        /// nested object with its own NameId and NameIdIssuer.
        /// </summary>
        private JsonUserId _userId;

        private JsonUserId _aadObjectId;

        [DataMember]
        public long Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        [DataMember]
        public bool IsHiddenInUi
        {
            get
            {
                return _hiddenInUi;
            }
            set
            {
                _hiddenInUi = value;
            }
        }

        [DataMember]
        public string LoginName
        {
            get
            {
                return _loginName;
            }
            set
            {
                _loginName = value;
            }
        }

        [DataMember]
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        [DataMember]
        public long PrincipalType
        {
            get
            {
                return _principalType;
            }
            set
            {
                _principalType = value;
            }
        }

        [DataMember]
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
            }
        }

        [DataMember]
        public bool IsEmailAuthenticationGuestUser
        {
            get
            {
                return _isEmailAuthenticationGuestUser;
            }
            set
            {
                _isEmailAuthenticationGuestUser = value;
            }
        }

        [DataMember]
        public bool IsShareByEmailGuestUser
        {
            get
            {
                return _isShareByEmailGuestUser;
            }
            set
            {
                _isShareByEmailGuestUser = value;
            }
        }

        [DataMember]
        public bool IsSiteAdmin
        {
            get
            {
                return _isSiteAdmin;
            }
            set
            {
                _isSiteAdmin = value;
            }
        }

        [DataMember]
        public JsonUserId UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
            }
        }

        [DataMember]
        public JsonUserId AadObjectId
        {
            get
            {
                return _aadObjectId;
            }
            set
            {
                _aadObjectId = value;
            }
        }
    }
}
