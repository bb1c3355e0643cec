/*
 * Contract with one method returning whether validation succeeded.
 */
namespace Ellavan.ADA.AicIntegration
{
    internal interface IAicLicenseVerifier
    {
        bool Validate();
    }
}
