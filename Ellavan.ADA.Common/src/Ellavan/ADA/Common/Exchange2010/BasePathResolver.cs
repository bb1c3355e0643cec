/*
 * Base for resolving the object path of an audit event. The constructor loads an omit-list
 * container for the given domain and list name, and ResolvePath by default returns the event's
 * ObjectModified value unchanged.
 */
using System;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.Exchange2010
{
    public abstract class BasePathResolver
    {
        private PropContainer omitContainer;
        protected string domainName = String.Empty;

        protected BasePathResolver(UserListNames filename, string domainName)
        {
            this.domainName = domainName;
            this.omitContainer = ContainerLoader.LoadPropContainer(domainName, filename, EllaVanFolders.OmitLists);
        }

        public virtual string ResolvePath(AALResult._Event aalResultEvent)
        {
            return aalResultEvent.ObjectModified;
        }

    }
}
