/*
 * Hands out one shared cmdlet mapper, path processor and cmdlet processor, each held in a static
 * field. Each is rebuilt whenever a caller asks for a domain other than the one it was built for.
 * The cmdlet processor is built from the mapper and path processor of the same domain. Alternating
 * requests between two domains therefore rebuild all three on every call.
 */
#region Usings


#endregion

namespace Ellavan.ADA.Common.Exchange2010
{
	/// <summary>
	/// Each product is kept in a static field and created again when asked for a different domain
	/// than the one it was built for; the null checks are not locked.
	/// </summary>
	public class ExchangeCmdletProcessorFactory : ICmdletProcessorFactory
	{
	    private static	CmdletToECRChangeMapper _cmdletToECRChangeMapper;
		private static  ExchangeCmdletProcessor _exchangeCmdletProcessor;
        private static PathProcessor _pathProcessor;
        /// <summary>
        /// Each domain field records which domain its cached object was built for. The != test is
        /// ordinal and case-sensitive, so "corp" and "CORP" count as different domains and trigger
        /// a rebuild.
        /// </summary>
        private static string _mapperDomainName;
        private static string _processorDomainName;
        private static string _pathProcessorDomainName;
		
		public	ICmdletMapper		GetCmdletMapper(string domainName)		
		{
            if (ExchangeCmdletProcessorFactory._cmdletToECRChangeMapper == null || ExchangeCmdletProcessorFactory._mapperDomainName != domainName)
            {
                ExchangeCmdletProcessorFactory._cmdletToECRChangeMapper = new CmdletToECRChangeMapper(domainName);
                ExchangeCmdletProcessorFactory._mapperDomainName = domainName;
            }
			return ExchangeCmdletProcessorFactory._cmdletToECRChangeMapper;
		}

		public	ICmdletProcessor	GetCmdletProcessor(string	domainName)
		{
			if(ExchangeCmdletProcessorFactory._exchangeCmdletProcessor == null || ExchangeCmdletProcessorFactory._processorDomainName != domainName)
			{
				// Building a processor for a new domain goes through the two getters, which may
				// replace the cached mapper and path processor as well.
				ExchangeCmdletProcessorFactory._exchangeCmdletProcessor = new ExchangeCmdletProcessor(this.GetCmdletMapper(domainName), this.GetPathProcessor(domainName), domainName);
				ExchangeCmdletProcessorFactory._processorDomainName = domainName;
			}

            return ExchangeCmdletProcessorFactory._exchangeCmdletProcessor;
		}

        public PathProcessor GetPathProcessor(string domainName)
        {
            if (ExchangeCmdletProcessorFactory._pathProcessor == null || ExchangeCmdletProcessorFactory._pathProcessorDomainName != domainName)
            {
                ExchangeCmdletProcessorFactory._pathProcessor = new PathProcessor(domainName);
                ExchangeCmdletProcessorFactory._pathProcessorDomainName = domainName;
            }
            return ExchangeCmdletProcessorFactory._pathProcessor;
        }
    }
}
