/*
 * Turns HTML-formatted report text into plain text. It replaces non-breaking space entities,
 * strips tags with HtmlAgilityPack, decodes the remaining entities and trims trailing whitespace.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.GroupPolicy
{
	public static class HtmlConverter
	{
		public static string ConvertHtmlCharsAndTags(string input)
		{
			// Null and empty input is returned unchanged.
			if (string.IsNullOrEmpty(input))
			{
				return input;
			}
			if (input.Contains("&nbsp;"))
			{
				input = input.Replace("&nbsp;", " ");
				// Trailing spaces and semicolons are trimmed only when the text held &nbsp;.
				// Example: "a&nbsp;" becomes "a ", then "a".
				input = input.TrimEnd(new char[] { ' ', ';' });
			}
			// The HTML parser runs only when the text holds both angle brackets, so plain text is
			// not parsed.
			if (input.Contains("<") && input.Contains(">"))
			{
				HtmlDocument doc = new HtmlDocument();
				doc.LoadHtml(input);
				input = doc.DocumentNode.InnerText;
			}
			input = HtmlEntity.DeEntitize(input);
			input = input.TrimEnd(new char[] { ' ', '\n', '\t', '\r', '\u0001' });
			return input;
		}

		public static List<string> ConvertHtmlCharsAndTags(IEnumerable<string> input)
		{
			List<string> result = new List<string>();
			foreach (string value in input)
			{
				result.Add(HtmlConverter.ConvertHtmlCharsAndTags(value));
			}
			return result;
		}
	}	
}
