/*
 * Configuration side: computer or user.
 */
namespace Ellavan.ADA.Common
{
    public enum Configuration
    {
        Computer,
        User
    }
}
