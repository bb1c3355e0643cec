// Written from its callers (EventWriter.WriteTaskCompletedEvent tests the Error and Warning bits;
// 173 ServiceHost sets Ok, Warning, Error); the original enum was lost.
namespace Ellavan.SQLA.Common.StateProvider
{
    using System;

    [Flags]
    public enum State
    {
        Ok = 0,
        Warning = 1,
        Error = 2,
    }
}
