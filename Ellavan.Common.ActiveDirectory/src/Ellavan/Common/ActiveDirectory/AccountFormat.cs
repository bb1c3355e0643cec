/*
 * Names the forms an account name can take; Unknown is the zero default.
 */
namespace Ellavan.Common.ActiveDirectory
{
    public enum AccountFormat
    {
        Unknown = 0,
        NTAccount,
        UserPrincipleName,

    }
}
