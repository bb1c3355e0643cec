/*
 * Static guard helpers that throw the matching argument or disposal exception when a check fails
 * and otherwise return without effect, so a caller can validate each input in one line before
 * doing any work.
 */
using System;

internal static class ArgumentValidation
{
    public static void ValidateNotNull(object value, string parameterName)
    {
        if (value == null)
        {
            throw new ArgumentNullException(parameterName);
        }
    }

    public static void ValidateNotNullOrEmpty(string value, string parameterName)
    {
        if (string.IsNullOrEmpty(value))
        {
            // An empty string fails the same way as null, and both raise ArgumentException rather
            // than ArgumentNullException.
            throw new ArgumentException(parameterName + " cannot be null or empty.", parameterName);
        }
    }

    public static void ValidateNotEmptyGuid(Guid value, string parameterName)
    {
        if (value == Guid.Empty)
        {
            throw new ArgumentException(parameterName + " cannot be an empty guid.", parameterName);
        }
    }

    public static void EnsureOpen(bool isDisposed, string objectName)
    {
        if (isDisposed)
        {
            throw new ObjectDisposedException(objectName);
        }
    }
}
