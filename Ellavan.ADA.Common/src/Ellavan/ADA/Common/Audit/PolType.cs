/*
 * Policy side: computer or user.
 */
namespace Ellavan.ADA.Common.Audit
{
    public enum PolType
    {
        Computer,
        User
    }
}
