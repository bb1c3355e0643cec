/*
 * Holds one web record as a data contract. Scalar fields (an Id kept as a string, unlike the long
 * Id of JsonUser, plus Title and Url) sit beside five JsonCollection members. These nest role
 * assignments, role definitions, site users, site groups and child webs. Only the properties
 * marked [DataMember] enter the serialized form, each under its property name.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
    [DataContract]
    internal class JsonWeb : JsonIdentityObject
    {
        private string _id;

        private string _title;
        /// <summary>
        /// Uri is a primitive type for data-contract serialization, so Url is written as its string
        /// form and parsed back into a Uri when read.
        /// </summary>
        private Uri _url;
        /// <summary>
        /// Stored as it was read. Nothing in this class ties this flag to whether RoleAssignments
        /// holds any entries.
        /// </summary>
        private bool _hasUniqueRoleAssignments;
        /// <summary>
        /// Each collection field stays null when its member is absent from the input. Code that
        /// reads these properties must therefore allow for null rather than expect an empty
        /// collection.
        /// </summary>
        private JsonCollection<JsonRoleAssignment> _roleAssignments;
        private JsonCollection<JsonRoleDefinition> _roleDefinitions;
        private JsonCollection<JsonUser> _siteUsers;
        private JsonCollection<JsonGroup> _siteGroups;
        private JsonCollection<JsonChildWeb> _webs;

        [DataMember]
        public string Id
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
        public Uri Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }

        [DataMember]
        public bool HasUniqueRoleAssignments
        {
            get
            {
                return _hasUniqueRoleAssignments;
            }
            set
            {
                _hasUniqueRoleAssignments = value;
            }
        }

        [DataMember]
        public JsonCollection<JsonRoleAssignment> RoleAssignments
        {
            get
            {
                return _roleAssignments;
            }
            set
            {
                _roleAssignments = value;
            }
        }

        [DataMember]
        public JsonCollection<JsonRoleDefinition> RoleDefinitions
        {
            get
            {
                return _roleDefinitions;
            }
            set
            {
                _roleDefinitions = value;
            }
        }

        [DataMember]
        public JsonCollection<JsonUser> SiteUsers
        {
            get
            {
                return _siteUsers;
            }
            set
            {
                _siteUsers = value;
            }
        }

        [DataMember]
        public JsonCollection<JsonGroup> SiteGroups
        {
            get
            {
                return _siteGroups;
            }
            set
            {
                _siteGroups = value;
            }
        }

        [DataMember]
        public JsonCollection<JsonChildWeb> Webs
        {
            get
            {
                return _webs;
            }
            set
            {
                _webs = value;
            }
        }
    }
}
