/*
 * Turns one audit record into a list of activity records: Create requires Source to be set, then
 * hands an empty list and a SharePoint visitor, built once in the constructor, to the record's
 * AcceptVisitor. The visitor fills the list, and the list is returned as the result. The same
 * visitor instance is reused by every Create call on this builder.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.SharePoint.Interfaces.Audit;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.AuditArchive.Models;
using Ellavan.Spa.Common.UserAgent.Interfaces;

namespace Ellavan.O365.Spa.Core.AuditArchive
{
    public class ActivityRecordBuilder : ICreationPolicy<IEnumerable<ActivityRecord>>
    {
        public ActivityRecordBuilder(Guid auditSystem, 
            IManagedObject managedObject, 
            string tenantName, 
            string auditItemValue,
            IUserAgentProcessor<string> userAgentProcessor,
            SharePointServiceProvider serviceProvider)
        {
            _creator = new SharePointActivityRecordVisitor(auditSystem, managedObject, tenantName, auditItemValue, userAgentProcessor, serviceProvider);
        }

        private readonly SharePointActivityRecordVisitor _creator;

        public AuditRecord Source { get; set; }

        public IEnumerable<ActivityRecord> Create()
        {
            // Source must be assigned before each Create; an unset Source fails here with an
            // ArgumentException rather than later inside the visitor.
            if (Source == null)
                throw new ArgumentException(@"ActivityRecord is null.", nameof(Source));

            ICollection<ActivityRecord> items = new List<ActivityRecord>();
            // The visitor adds its results to items, so a record that yields nothing gives an
            // empty list, not null.
            Source.AcceptVisitor(items, _creator);
            return items;
        }
    }
}
