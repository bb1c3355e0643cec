using System;

namespace Ellavan.DDC.API
{
    /// <summary>
    /// Thrown by VersionValidatorApiAccessor when the classification service is older than the
    /// minimum supported version.
    /// </summary>
    [Serializable]
    public class InvalidIxdevoVersionException : Exception
    {
    }
}
