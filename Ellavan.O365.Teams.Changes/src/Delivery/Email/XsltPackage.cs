/*
 * The three stylesheet package choices: initial, normal and license-expired.
 */
namespace Ellavan.O365.Teams.Changes.Delivery.Email
{
    enum XsltPackage
    {
        Initial,
        Normal,
        LicenseExpired
    }
}
