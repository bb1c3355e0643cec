/*
 * Turns one change into nodes by combining a membership converter with a change converter. It owns
 * the membership converter and disposes it.
 */
using System;
using System.Collections.Generic;

using Ellavan.AuditCore;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.ExchangeAuditDataModel;

namespace Ellavan.O365.ExchangeOnline.Conveyor.AuditCore
{
    public class AuditCoreChangesConverter : IAuditDataToNodeConverter<IChange>, IDisposable
    {
        private IAuditDataToNodeConverter<IChange> changesConverter;
        private IMembershipToNodeConverter<IChange> membershipConverter;
        
        public AuditCoreChangesConverter(IAuditDataToNodeConverter<IChange> changesConverter, IMembershipToNodeConverter<IChange> membershipConverter)
        {
            this.changesConverter = changesConverter;
            this.membershipConverter = membershipConverter;
        }

        #region IAuditDataToNodeConverter Members

        /// <summary>
        /// Membership nodes come first in the returned list, followed by the nodes from the change
        /// converter; both converters see the same change and metadata.
        /// </summary>
        public IEnumerable<IACNode> Convert(IChange change, ChangeMetadata metadata)
        {
            var nodes = new List<IACNode>();
            IEnumerable<IACNode> membershipNode = this.membershipConverter.Convert(change, metadata);
            nodes.AddRange(membershipNode);
            nodes.AddRange(this.changesConverter.Convert(change, metadata));
            return nodes;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The membership converter must implement IDisposable, or the cast throws; a null
        /// converter is skipped.
        /// </summary>
        public void Dispose()
        {
            if (this.membershipConverter != null)
                ((IDisposable)this.membershipConverter).Dispose();
        }

        #endregion
    }
}
