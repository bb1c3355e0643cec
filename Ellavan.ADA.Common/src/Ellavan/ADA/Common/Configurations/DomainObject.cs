/*
 * Holds a domain name with an optional Domain object and exposes the names of that domain's
 * controllers, built lazily from the Domain and kept for later reads.
 */
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;

namespace Ellavan.ADA.Common.Configurations
{
    public class DomainObject
    {
        protected string domainName;
        protected Domain domain;
        protected List<string> domainControllers = null;

        public DomainObject(string domainName)
        {
            this.domainName = domainName;
        }


        public DomainObject(Domain domain)
            : this(domain.Name)
        {
            this.domain = domain;
        }

        public string DomainName
        {
            get { return domainName; }
            set { domainName = value; }
        }

        public Domain Domain
        {
            get { return domain; }
            set { domain = value; }
        }

        public List<string> DomainControllers
        {
            get
            {
                // The list is filled once on first read and needs Domain to be set; later changes
                // to Domain or DomainName do not rebuild it.
                if (domainControllers == null)
                {
                    domainControllers = new List<string>();
                    foreach (DomainController dc in domain.DomainControllers)
                        domainControllers.Add(dc.Name);
                }
                return domainControllers;
            }

        }
    }
}
