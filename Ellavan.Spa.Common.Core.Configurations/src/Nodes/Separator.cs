/*
 * Supplies the backslash that joins node names into configuration paths.
 */
namespace Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes
{
    internal static class Separator
    {
        public static string Value { get; } = @"\";
    }
}
