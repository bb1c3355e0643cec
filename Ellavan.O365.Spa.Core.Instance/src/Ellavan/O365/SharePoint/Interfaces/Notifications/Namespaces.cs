// IInstanceInitializationData imports Ellavan.O365.SharePoint.Interfaces.Notifications, which no
// file in the tree declares and from which it takes no type: declared empty so the using resolves.
namespace Ellavan.O365.SharePoint.Interfaces.Notifications { }
