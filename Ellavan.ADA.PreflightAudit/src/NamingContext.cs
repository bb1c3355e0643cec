/*
 * Naming contexts an audit configuration can target; SACL updates handle only Domain and
 * Configuration.
 */
namespace Ellavan.ADA.PreflightAudit
{
    internal enum NamingContext
    {
        Domain = 0,
        Configuration = 1,
        Schema = 2,
    }
}
