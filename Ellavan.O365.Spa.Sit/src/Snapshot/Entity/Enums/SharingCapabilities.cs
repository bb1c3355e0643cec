/*
 * Sharing levels with explicit values 0 to 3. Disabled is 0, so it is also the default value.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums
{
    enum SharingCapabilities
    {
        Disabled = 0, // https://msdn.microsoft.com/EN-US/library/microsoft.sharepoint.client.sharingcapabilities.aspx
        ExternalUserSharingOnly = 1,
        ExternalUserAndGuestSharing = 2,
        ExistingExternalUserSharingOnly = 3
    }
}
