/*
 * Declares a health logger with error and warning entries at two scopes: general, and per
 * container identified by a string id.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Common
{
    public interface IHealthLogger
    {
        void LogCommonError(string errorMessage);
        
        void LogCommonWarning(string errorMessage);
        
        void LogContainerError(string errorMessage, string containerId);
        
        void LogContainerWarning(string errorMessage, string containerId);
    }
}
