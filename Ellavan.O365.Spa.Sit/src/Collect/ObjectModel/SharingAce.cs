/*
 * Pairs a numeric id with an identity name for one sharing entry.
 */
namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public class SharingAce
    {
        public long Id { get; set; }

        public string IdentityName { get; set; }
    }
}
