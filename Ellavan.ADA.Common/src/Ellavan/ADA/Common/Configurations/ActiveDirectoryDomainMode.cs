/*
 * Domain functional levels in rising order, so later members have higher default values and can be
 * compared numerically.
 */
namespace Ellavan.ADA.Common.Configurations
{
    public enum ActiveDirectoryDomainMode
    {
        Windows2000MixedDomain,
        Windows2000NativeDomain,
        Windows2003InterimDomain,
        Windows2003Domain,
        Windows2008Domain,
        Windows2008R2Domain,
        Windows2012Domain,
        Windows2012R2Domain,
        Windows2016Domain
    }
}
