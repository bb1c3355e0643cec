/*
 * The three kinds of email: initial, summary and license-expired notices.
 */
namespace Ellavan.O365.Teams.Changes.Delivery.Email
{
    public enum EmailType
    {
        Initial,
        Summaries,
        LicenseExpired
    }
}
