/*
 * Orders status levels from None through Fatal, and the enum is marked Serializable.
 */
namespace Ellavan.Spa.Common.Sit.StatusStorage.Entity
{
    using System;

    [Serializable]
    internal enum StatusLevel
    {
        None,

        Succeeded,

        Warning,

        Failed,

        Fatal
    }
}
