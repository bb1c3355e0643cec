/*
 * Maps Graph OData type strings, compared case-insensitively, to ObjectType values; null, empty or
 * unlisted strings give ObjectType.Unknown and false.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
	internal class ObjectTypeParser
	{
		/// <summary>
		/// Keys ignore case, so "#Microsoft.Graph.User" still maps to User.
		/// </summary>
		private static readonly Dictionary<string, ObjectType> TypesDictionary = new(StringComparer.OrdinalIgnoreCase)
	{
		{ "#microsoft.graph.group", ObjectType.Group },
		{ "#microsoft.graph.user", ObjectType.User },
		{ "#microsoft.graph.device", ObjectType.Device },
	};

		public static bool TryParseODataType(string odataType, out ObjectType type)
		{
			if (string.IsNullOrEmpty(odataType))
			{
				type = ObjectType.Unknown;
				return false;
			}
			if (TypesDictionary.TryGetValue(odataType, out type))
				return true;

			// Resets to Unknown rather than keeping the value TryGetValue left on a miss.
			type = ObjectType.Unknown;
			return false;
		}
	}
}
