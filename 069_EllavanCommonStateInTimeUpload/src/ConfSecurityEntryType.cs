using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.Common.StateInTimeUpload
{
    /// <summary>
    /// Values are distinct bits, 1, 2 and 4, so they can be stored as an int.
    /// </summary>
    public enum ConfSecurityEntryType : int
    {
        Inherited = 1,
        Owner = 2,
        Explicit = 4
    }
}
