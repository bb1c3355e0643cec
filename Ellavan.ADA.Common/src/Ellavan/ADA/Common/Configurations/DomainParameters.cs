namespace Ellavan.ADA.Common.Configurations
{
    /// <summary>
    ///     Provides information about a Domain
    /// </summary>
    public class DomainParameters
    {
        /// <summary>
        /// Plain holder for the three name forms of one domain; no consistency between them is
        /// checked.
        /// </summary>
        private string domainName;
        private string dnsDomainName;
        private string dnDomainName;

        /// <summary>
        ///     Creates instance of <see cref="Ellavan.ADA.Common.Configurations.DomainParameters" />
        /// </summary>
        public DomainParameters(string domainName, string dnsDomainName, string dnDomainName)
        {
            this.domainName = domainName;
            this.dnsDomainName = dnsDomainName;
            this.dnDomainName = dnDomainName;
        }

        /// <summary>
        ///     The Windows-compatible name of the domain.
        /// </summary>
        public string DomainName
        {
            get { return domainName; }
            set { domainName = value; }
        }

        /// <summary>
        ///     The DNS name of the domain (samply, "example.com")
        /// </summary>
        public string DNSDomainName
        {
            get { return dnsDomainName; }
            set { dnsDomainName = value; }
        }

        /// <summary>
        ///     The DN form of the domain name. I.e. "dc=example,dc=com".
        /// </summary>
        public string DNDomainName
        {
            get { return dnDomainName; }
            set { dnDomainName = value; }
        }
    }
}
