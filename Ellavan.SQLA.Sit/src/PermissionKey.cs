/*
 * An exception that carries an integer code and an optional message. It exposes them through two
 * pairs of getters.
 */
using System;

internal sealed class PermissionKey : Exception
{
	private readonly int errorCode;

	private readonly string errorMessage;

	public PermissionKey(int errorCode)
	{
		this.errorCode = errorCode;
	}

	/// <summary>
	/// Chains to the code-only constructor, which leaves the message null, then sets the message.
	/// </summary>
	public PermissionKey(int errorCode, string errorMessage)
		: this(errorCode)
	{
		this.errorMessage = errorMessage;
	}

	// PermissionKeyComparer reads the code and message under these names.
	public int GetClassId() => GetErrorCode();

	public string GetName() => GetErrorMessage();

	public int GetErrorCode()
	{
		return errorCode;
	}

	public string GetErrorMessage()
	{
		return errorMessage;
	}
}
