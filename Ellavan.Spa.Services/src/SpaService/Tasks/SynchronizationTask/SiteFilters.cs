/*
 * Holds audit, security and view event filters for one site key. The three lists are created empty
 * in the constructor. The properties return those same list instances, so callers add filters
 * through them. Neither the key nor the list references can be replaced after construction.
 */
using System.Collections.Generic;

using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask
{
    class SiteFilters
    {
        readonly SiteKey siteKey;
        readonly List<AuditEventFilter> auditFilter;
        readonly List<SecurityEventFilter> securityFilter;
        readonly List<ViewEventFilter> viewFilter;

        public SiteFilters(SiteKey siteKey)
        {
            this.siteKey = siteKey;
            auditFilter = new List<AuditEventFilter>();
            securityFilter = new List<SecurityEventFilter>();
            viewFilter = new List<ViewEventFilter>();
        }

        public SiteKey SiteKey
        {
            get { return siteKey; }
        }

        public List<AuditEventFilter> AuditFilters
        {
            get { return auditFilter; }
        }
        public List<SecurityEventFilter> SecurityFilters
        {
            get { return securityFilter; }
        }
        public List<ViewEventFilter> ViewFilters
        {
            get { return viewFilter; }
        }
    }
}
