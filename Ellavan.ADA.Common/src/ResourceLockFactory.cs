/*
 * Creates reader-writer locks named by a fixed resource prefix followed by the caller's name, so
 * equal names give the same lock name. It also exposes a ten-minute lock timeout.
 */
using System;
using Ellavan.Common.Services.Threading;

internal sealed class ResourceLockFactory
{
    public static readonly TimeSpan LockTimeout = TimeSpan.FromMinutes(10);
    public static ReaderWriterResourceLock CreateLock(string name)
    {
        string prefix = ResourceStrings.GetString(-1403088102);
        return new ReaderWriterResourceLock(prefix + name);
    }
}
