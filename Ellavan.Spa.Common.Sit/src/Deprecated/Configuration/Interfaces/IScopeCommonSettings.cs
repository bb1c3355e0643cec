/*
 * Declares a scope's name and its type, both held as plain strings.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces
{
    public interface IScopeCommonSettings
    {
        string Name { get; }

        string Type { get; }        
    }
}
