/*
 * Returns the cmdlet mapper and the processor for a given domain name.
 */
namespace Ellavan.ADA.Common.Exchange2010
{
    public interface ICmdletProcessorFactory
    {
        ICmdletMapper GetCmdletMapper(string domainName);
        ICmdletProcessor GetCmdletProcessor(string domainName);
    }
}
