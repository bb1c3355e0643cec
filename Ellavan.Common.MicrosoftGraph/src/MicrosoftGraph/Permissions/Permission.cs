/*
 * Holds one permission on a resource: the resource id, the permission code, whether it is a role
 * or a scope, a resource display name, and two further ids assigned only through their setters.
 * The short constructor chains to the full one with Scope as the type and an empty display name.
 */
namespace Ellavan.Common.MicrosoftGraph.Permissions
{
    public class Permission
    {
        /// <summary>
        /// Id and ResourceSvcId are not set here and stay null until assigned.
        /// </summary>
        /// <summary>A delegated permission (the form 050's permission lists use).</summary>
        public Permission(string resourceId, string code) : this(resourceId, code, PermissionType.Scope)
        {
        }

        /// <summary>
        /// Stores each argument as given, with no null checks; leaving out the display name gives
        /// an empty string rather than null.
        /// </summary>
        public Permission(string resourceId, string code, PermissionType type, string resourceDisplayName = "")
        {
            ResourceId = resourceId;
            Code = code;
            Type = type;
            ResourceDisplayName = resourceDisplayName;
        }

        private string _id;
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _resourceId;
        public string ResourceId
        {
            get { return _resourceId; }
            set { _resourceId = value; }
        }

        private string _code;
        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        private string _resourceDisplayName;
        public string ResourceDisplayName
        {
            get { return _resourceDisplayName; }
            set { _resourceDisplayName = value; }
        }

        private string _resourceSvcId;

        public string ResourceSvcId
        {
            get { return _resourceSvcId; }
            set { _resourceSvcId = value; }
        }

        /// <summary>
        /// Application and Delegation or Delegated in PermissionType are aliases of Role and Scope,
        /// so comparing against either name gives the same result.
        /// </summary>
        private PermissionType _type;
        public PermissionType Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
