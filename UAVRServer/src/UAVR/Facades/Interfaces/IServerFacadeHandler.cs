/*
 * Declares a parameterless Register and UnRegister pair for internal handlers.
 */
namespace UAVR.Facades.Interfaces
{
    internal interface IServerFacadeHandler
    {
        void Register();
        void UnRegister();
    }
}
