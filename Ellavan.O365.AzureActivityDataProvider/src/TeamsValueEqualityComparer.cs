/*
 * Compares Azure AD values by their text, ignoring case, and falls back to the object GUID when
 * both texts are empty. Also provides list helpers that reject null.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAdAuditDataModel;

internal sealed class AzureAdValueComparer : EqualityComparer<AzureAdValue>
{
	public override bool Equals(AzureAdValue x, AzureAdValue y)
	{
		if (ReferenceEquals(x, null) && ReferenceEquals(y, null))
			return true;

		if (ReferenceEquals(x, null))
			return false;

		if (ReferenceEquals(y, null))
			return false;

		// If exactly one of the two texts is null or empty, the values are unequal.
		if (string.IsNullOrEmpty(x.Value) || string.IsNullOrEmpty(y.Value))
		{
			// Two empty texts match only on the same non-empty GUID, so values with empty text and
			// Guid.Empty are never equal here.
			if (string.IsNullOrEmpty(x.Value) && string.IsNullOrEmpty(y.Value))
				return x.ObjectGuid != Guid.Empty && y.ObjectGuid != Guid.Empty && x.ObjectGuid == y.ObjectGuid;

			return false;
		}

		return x.Value.EqualsOrdinalIgnoreCase(y.Value);
	}

	public override int GetHashCode(AzureAdValue obj)
	{
		if (obj == null)
			return 0;

		// Hashes the same field that Equals compares, which keeps equal values on equal hashes.
		return string.IsNullOrEmpty(obj.Value) ? obj.ObjectGuid.GetHashCode() : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Value);
	}
}

internal static class ListExtensions
{
	internal static bool HasItems<T>(List<T> source)
	{
		if (source == null)
			throw new ArgumentNullException();

		return source.Count != 0;
	}

	internal static T FirstOrDefault<T>(List<T> source)
	{
		if (source == null)
			throw new ArgumentNullException();

		if (source.Count > 0)
			return source[0];

		return default(T);
	}    
}
