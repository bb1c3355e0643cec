/*
 * Groups security entries under one ACL identifier. The entry list is created empty per instance
 * and has no setter, so callers add or remove entries in place.
 */
using System.Collections.Generic;
using System;

namespace Ellavan.Common.StateInTimeUpload
{
	public class ConfRepSecurityValue : IConfRepSecurityValue
	{
        private Guid _securityAclId;
	    private readonly IList<IConfRepSecurityEntry> _securityEntries = new List<IConfRepSecurityEntry>();

        public ConfRepSecurityValue()
		{
		}

        public Guid AclId
        {
            get
            {
                return this._securityAclId;
            }
            set
            {
                this._securityAclId = value;
            }
        }

        public IList<IConfRepSecurityEntry> SecurityEntries
        {
            get { return this._securityEntries; }
        }
	}

}
