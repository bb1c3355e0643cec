#region Usings


#endregion

namespace Ellavan.ADA.Common.Exchange2010
{
	/// <summary>
	/// Each product is created once and kept in a static field, so the domain of the first call
	/// wins for all later calls on any domain; the null checks are not locked.
	/// </summary>
	public class ExchangeCmdletProcessorFactory : ICmdletProcessorFactory
	{
	    private static	CmdletToECRChangeMapper _cmdletToECRChangeMapper;
		private static  ExchangeCmdletProcessor _exchangeCmdletProcessor;
        private static PathProcessor _pathProcessor;
		
		public	ICmdletMapper		GetCmdletMapper(string domainName)		
		{
            if (ExchangeCmdletProcessorFactory._cmdletToECRChangeMapper == null)
                ExchangeCmdletProcessorFactory._cmdletToECRChangeMapper = new CmdletToECRChangeMapper(domainName);
			return ExchangeCmdletProcessorFactory._cmdletToECRChangeMapper;
		}

		public	ICmdletProcessor	GetCmdletProcessor(string	domainName)
		{
			if(ExchangeCmdletProcessorFactory._exchangeCmdletProcessor == null)
				ExchangeCmdletProcessorFactory._exchangeCmdletProcessor = new ExchangeCmdletProcessor(this.GetCmdletMapper(domainName), this.GetPathProcessor(domainName), domainName);

            return ExchangeCmdletProcessorFactory._exchangeCmdletProcessor;
		}

        public PathProcessor GetPathProcessor(string domainName)
        {
            if (ExchangeCmdletProcessorFactory._pathProcessor == null)
                ExchangeCmdletProcessorFactory._pathProcessor = new PathProcessor(domainName);
            return ExchangeCmdletProcessorFactory._pathProcessor;
        }
    }
}
