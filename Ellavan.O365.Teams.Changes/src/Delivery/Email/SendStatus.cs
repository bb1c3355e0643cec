/*
 * Send outcomes from the client's reply; Unknown is the default value, zero.
 */
namespace Ellavan.O365.Teams.Changes.Delivery.Email
{
    public enum SendStatus
    {
        Unknown,
        Rejected,
        Accepted,
        Busy,
        Error,
    }
}
