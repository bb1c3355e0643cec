using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal;


namespace Ellavan.Interop
{
    /// <summary>
    /// Zwraca handle do componentu
    /// </summary>
    public interface IComponentHandleHolder
    {
         /// <summary>
         /// Implementers give out their component handle through this single call.
         /// </summary>
         ComponentBaseHandle GetHandle();
    }
}
