/*
 * Named folder kinds: omit lists, rules, data and provider.
 */
namespace Ellavan.ADA.Common
{
    public enum EllaVanFolders
    {
        OmitLists,
        Rules,
        Data,
        Provider
    }
}
