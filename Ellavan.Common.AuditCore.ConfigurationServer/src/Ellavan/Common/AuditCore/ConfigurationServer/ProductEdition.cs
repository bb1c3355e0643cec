/*
 * Editions numbered 0 to 4; the state reader maps undefined numbers to null.
 */
namespace Ellavan.Common.AuditCore.ConfigurationServer
{
    public enum ProductEdition { Freeware = 0, SMB = 1, Standard = 2, Advanced = 3, Evaluation = 4 }
}
