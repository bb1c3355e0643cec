/*
 * Gives the depth of an object path as its count of backslash separators, once the path prefix is
 * treated as one backslash.
 */
namespace Ellavan.DDC.FileServersCore
{
	using System;
	using System.Linq;
	using Ellavan.DataClassification;
	using Ellavan.DataClassification.Core;

	public static class ObjectIndentLevel
	{
		public static void Update(DataClassificationObject dcObject)
		{
			dcObject.IndentLevel = Update(dcObject.PageUrl);
		}

		public static int Update(string objectPath)
		{
			var prefix = SlashSymbolParser.Prefix();
			// Prefix + "srv\share\a.txt" becomes "\srv\share\a.txt", giving an indent level of 3.
			return objectPath.Replace(prefix, @"\").Count(c => c.Equals(Convert.ToChar(@"\")));
		}
	}
}
