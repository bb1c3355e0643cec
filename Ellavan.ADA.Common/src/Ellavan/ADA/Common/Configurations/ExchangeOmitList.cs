/*
 * Filters Exchange server names against per-domain omit lists, letting a value pass when the list
 * does not contain it. The abstract base loads its omit container lazily on the first string check
 * and keeps it. Each subclass chooses which ServerCatalog name is checked and which list is
 * loaded: the NetBIOS name for the 2003 variant and the FQDN for the 2010 variant.
 */
using System;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.Configurations
{
    public abstract class OmitExchangeServerListRecordFilter : IFilter<string>, IFilter<ServerCatalog>
    {
        protected string domainName;
        Ellavan.ADA.Common.EllavanLists.IOmitContainer omitContainer;

        protected abstract EllavanLists.IOmitContainer Initialize();

        public abstract bool Filter(ServerCatalog sc);

        protected OmitExchangeServerListRecordFilter(string domainName)
        {
            this.domainName = domainName;
        }

        public bool Filter(string obj)
        {
            // Initialize runs only while the container is null, so the list is read once per
            // filter instance, and a later change to the stored list is not seen by that instance.
            if (omitContainer == null)
            {
                omitContainer = Initialize();
            }
            return !omitContainer.Contains(obj);
        }
    }

    public class OmitExchangeServerListRecordFilter2003 : OmitExchangeServerListRecordFilter
    {
        public OmitExchangeServerListRecordFilter2003(string domainName) : base(domainName)
        {
        }

        public override bool Filter(ServerCatalog sc)
        {
            return Filter(sc.NetBiosName);
        }

        protected override Ellavan.ADA.Common.EllavanLists.IOmitContainer Initialize()
        {
            return new ListContainersLoader(this.domainName, null).ExchangeNetBiosServerOmitContainer();
        }
    }


    public class OmitExchangeServerListRecordFilter2010 : OmitExchangeServerListRecordFilter
    {
        public OmitExchangeServerListRecordFilter2010(string domainName) : base(domainName)
        {
        }

        public override bool Filter(ServerCatalog sc)
        {
            return Filter(sc.ServerFQDN);
        }

        protected override Ellavan.ADA.Common.EllavanLists.IOmitContainer Initialize()
        {
            return new ListContainersLoader(this.domainName, null).ExchangeFqdnServerOmitContainer();
        }
    }
}
