/*
 * Names a lock's kind, reader or writer, exposed through ILockInfo.
 */
namespace Ellavan.Common.DcLib.Utils
{
    public interface ILockInfo
    {
        LockType LockType { get; }
    }

    public enum LockType
    {
        Reader,
        Writer
    }
}
