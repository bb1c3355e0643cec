/*
 * Outcome levels for a collection, from no problem through warning to error.
 */
namespace Ellavan.O365.Teams.Changes.Delivery.Email
{
    enum CollectionState
    {
        None,
        Warning,
        Error
    }
}
