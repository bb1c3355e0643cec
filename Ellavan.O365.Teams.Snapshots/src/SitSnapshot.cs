/*
 * Base for snapshot types: keeps the session passed in, exposes it through a virtual property, and
 * makes subclasses give a segment name and their property name pairs.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Teams.Common;

namespace Ellavan.O365.Teams.Snapshots
{
    public abstract class SitSnapshot
    {
        private readonly Session session;

        public SitSnapshot(Session session)
        {
            this.session = session;
        }

        public virtual Session Session => this.session;

        public abstract String SegmentName { get; }
        public abstract IEnumerable<(String Name, String FriendlyName)> GetAllProperties();
    }
}
