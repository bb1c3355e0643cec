/*
 * Delivery outcome for one address; ParseSendResult leaves Error null on success.
 */
namespace Ellavan.O365.Teams.Changes.Delivery.Email
{
    public class RecipientStatus
    {
        public string Error { get; internal set; }
        public string Address { get; internal set; }
    }
}
