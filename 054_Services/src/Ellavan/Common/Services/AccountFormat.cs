namespace Ellavan.Common.Services
{
    public enum AccountFormat
    {
        /// <summary>
        /// Unknown is the default value (0) of an uninitialized field.
        /// </summary>
        Unknown,
        NTAccount,
        UserPrincipleName
    }
}
