/*
 * Kinds of directory object; Unknown is zero, so a default value reads as Unknown.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    public enum ObjectType
    {
        Unknown,
        User,
        Group,
        Device,
    }
}
