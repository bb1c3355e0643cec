/*
 * Sharing levels with explicit values 0 to 3, so reordering the members would change no number.
 * Disabled is 0 and so is the default.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Enums
{
    enum SharingCapabilities
    {
        Disabled = 0, // https://msdn.microsoft.com/EN-US/library/microsoft.sharepoint.client.sharingcapabilities.aspx
        ExternalUserSharingOnly = 1,
        ExternalUserAndGuestSharing = 2,
        ExistingExternalUserSharingOnly = 3
    }
}
