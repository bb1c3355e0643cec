namespace Ellavan.ADA.Common.Exchange2010
{
    /// <summary>
    /// Written from its caller (ShareChangeProcessor) after ExchangeCmdletProcessorFactory: the
    /// factory of the mapper and processor that turn admin-audit-log cmdlets into Active Directory
    /// changes. Each is made once per factory, for the domain of the first call.
    /// </summary>
    public class ADCmdletProcessorFactory : ICmdletProcessorFactory
    {
        private CmdletToADChangeMapper _mapper;
        private BaseCmdletProcessor _processor;
        private PathProcessor _pathProcessor;

        public ICmdletMapper GetCmdletMapper(string domainName)
        {
            if (_mapper == null)
                _mapper = new CmdletToADChangeMapper(domainName);
            return _mapper;
        }

        public ICmdletProcessor GetCmdletProcessor(string domainName)
        {
            if (_processor == null)
                _processor = new BaseCmdletProcessor(GetCmdletMapper(domainName), GetPathProcessor(domainName), domainName);
            return _processor;
        }

        public PathProcessor GetPathProcessor(string domainName)
        {
            if (_pathProcessor == null)
                _pathProcessor = new PathProcessor(domainName);
            return _pathProcessor;
        }
    }
}
