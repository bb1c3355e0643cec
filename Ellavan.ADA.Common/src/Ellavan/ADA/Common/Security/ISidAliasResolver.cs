/*
 * Maps a SID alias string to its resolved string form.
 */
namespace Ellavan.ADA.Common.Security
{
    public interface ISidAliasResolver
    {
        string Resolve(string alias);
    }
}
