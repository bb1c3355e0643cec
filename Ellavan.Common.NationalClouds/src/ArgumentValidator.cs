/*
 * Guard helpers that throw when an argument is null, a string is null or empty, a Guid equals
 * Guid.Empty, or the caller reports itself disposed, adding a shared resource text to the
 * parameter name.
 */
using System;
using Ellavan.Common.NationalClouds;

internal static class ArgumentValidator
{
	public static void ThrowIfNull(object param, String paramName)
	{
		if (param == null)
		{
			throw new ArgumentNullException(paramName);
		}
	}

	public static void ThrowIfNullOrEmpty(String param, String paramName)
	{
		if (String.IsNullOrEmpty(param))
		{
			throw new ArgumentException(paramName + SR.GetString(SR.ParameterNullOrEmpty), paramName);
		}
	}

	public static void ThrowIfEmptyGuid(Guid param, String paramName)
	{
		if (param == Guid.Empty)
		{
			throw new ArgumentException(paramName + SR.GetString(SR.ParameterNullOrEmpty), paramName);
		}
	}

	/// <summary>
	/// Takes the caller's own disposed flag rather than the object, and names the disposed object
	/// in the exception.
	/// </summary>
	public static void ThrowIfNotAvailable(bool isDisposed, String name)
	{
		if (isDisposed)
		{
			throw new ObjectDisposedException(name);
		}
	}
}
