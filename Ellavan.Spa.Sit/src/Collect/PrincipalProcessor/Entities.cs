/*
 * Plain data holders with no logic of their own: MPrincipal carries a principal's name, SID text,
 * principal type and two integer ids, and MRelation links two integers as a parent and a child.
 */
using System.Security.Principal;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Sit.Collect.PrincipalProcessor {
    internal class MPrincipal {
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as a string, unlike the binary SID byte arrays the helpers read.
        /// </summary>
        public string Sid
        {
            get;
            set;
        }

        public Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common.PrincipalType Type
        {
            get;
            set;
        }

        public int GlobalId
        {
            get;
            set;
        }

        public int TransitId
        {
            get;
            set;
        }
    }

    internal class MRelation {

        public int Parent {
            get;
            set;
        }

        public int Child {
            get;
            set;
        }
    }
}
