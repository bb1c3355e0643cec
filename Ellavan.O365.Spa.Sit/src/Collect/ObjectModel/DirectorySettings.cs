/*
 * Holds one directory-level flag: whether guests may access Office 365 group content.
 */
namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public class DirectorySettings
    {
        public bool AllowGuestsToAccessO365GroupContent { get; set; }
    }
}
