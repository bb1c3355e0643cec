/*
 * Contract for looking up the AD syntax of an attribute by its name.
 */
namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
    public interface IAdAttributeSyntaxProvider
    {
        AdAttributeSyntax GetAttributeSyntax(string attributeName);
    }
}
