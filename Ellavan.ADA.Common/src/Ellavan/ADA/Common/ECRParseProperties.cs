/*
 * Turns raw directory attribute values into readable text. A caller first passes a property name
 * to IsContainsToList, which looks it up case-insensitively in a fixed table and keeps the matched
 * spelling in static state. ParseProperty then tests that stored name against resource ids and
 * runs the matching converters over a working copy of the value: code-to-text maps, bit-flag
 * descriptions, seconds and size conversions, hex decoding, list formatting, the nested
 * ParseScheduleTime weekly schedule decoder and the InformationBlock offset parser. All of this
 * state is static, so the name stored by IsContainsToList and the ExchYear saved by ParseProperty
 * carry over into later calls until they are overwritten.
 */
using Ellavan.ADA.Common.Utils;
using System;
using System.Collections.Generic;
using System.Text;

namespace Ellavan.ADA.Common
{
	/// <summary>
	/// Static entry point; callers must call IsContainsToList before ParseProperty, because
	/// ParseProperty only looks at the name that the lookup stored.
	/// </summary>
	public static class ECRParseProperties
	{
		/// <summary>
		/// Passed together with ServerName to AdSddlConverter.BuildAccessDescription for one
		/// property, so both should be set before that property is parsed.
		/// </summary>
		public static string DomainName = String.Empty;
		public static string ServerName = String.Empty;

		/// <summary>
		/// Lookup table for IsContainsToList; every entry is resolved once, when the class is first
		/// used, and a name outside this table leaves currentPropertyName empty.
		/// </summary>
		private static string[] propertyNames = new string[]
		{
			ResourceStrings.GetString(-1403041963), ResourceStrings.GetString(-1403041351), ResourceStrings.GetString(-1403041392),
			ResourceStrings.GetString(-1403041422), ResourceStrings.GetString(-1403042038), ResourceStrings.GetString(-1403042006),
			ResourceStrings.GetString(-1403041996), ResourceStrings.GetString(-1403043629), ResourceStrings.GetString(-1403043700),
			ResourceStrings.GetString(-1403043668), ResourceStrings.GetString(-1403041471), ResourceStrings.GetString(-1403043664),
			ResourceStrings.GetString(-1403041486), ResourceStrings.GetString(-1403043758), ResourceStrings.GetString(-1403043828),
			ResourceStrings.GetString(-1403043809), ResourceStrings.GetString(-1403043778), ResourceStrings.GetString(-1403043391),
			ResourceStrings.GetString(-1402995384), ResourceStrings.GetString(-1403043337), ResourceStrings.GetString(-1403043417),
			ResourceStrings.GetString(-1403043505), ResourceStrings.GetString(-1403043476), ResourceStrings.GetString(-1403043465),
			ResourceStrings.GetString(-1403043561), ResourceStrings.GetString(-1403043527), ResourceStrings.GetString(-1403043135),
			ResourceStrings.GetString(-1403043085), ResourceStrings.GetString(-1403043162), ResourceStrings.GetString(-1403043260),
			ResourceStrings.GetString(-1403043210), ResourceStrings.GetString(-1403043283), ResourceStrings.GetString(-1403043269),
			ResourceStrings.GetString(-1403042879), ResourceStrings.GetString(-1403042817), ResourceStrings.GetString(-1403042928),
			ResourceStrings.GetString(-1403042889), ResourceStrings.GetString(-1403042963), ResourceStrings.GetString(-1403043058),
			ResourceStrings.GetString(-1403043027), ResourceStrings.GetString(-1403043019), ResourceStrings.GetString(-1403036440),
			ResourceStrings.GetString(-1403036532), ResourceStrings.GetString(-1403036490), ResourceStrings.GetString(-1403036607),
			ResourceStrings.GetString(-1403036571)
		};
		/// <summary>
		/// Holds the table's own spelling of the last name matched by IsContainsToList;
		/// IsCurrentProperty and ParseScheduleTime.Get2003 both compare against it
		/// case-insensitively.
		/// </summary>
		private static string currentPropertyName = string.Empty;
		/// <summary>
		/// Overwritten at the start of every ParseProperty call and read by ParseScheduleTime.Parse
		/// to choose the day layout of a schedule value.
		/// </summary>
		private static ExchYear exchangeYear = ExchYear.Exch_2003;

		/// <summary>
		/// Labels for the two halves of ParseInformationBlocks output; the member name itself (via
		/// ToString) is written as a heading, and None suppresses the heading.
		/// </summary>
		public enum informationBlockAccessNames
		{
			None = -1,
			Granted = 0,
			Denied = 1,
			Accept = 2,
			Deny = 3
		}

		/// <summary>
		/// Size units for ConvertSize, where each step up is a factor of 1024.
		/// </summary>
		public enum ConvertValue
		{
			Bytes,
			KBytes,
			MBytes,
			GBytes
		}

		/// <summary>
		/// The underlying values equal the year numbers; ParseScheduleTime only tests for Exch_2003
		/// and treats every other value with the second layout.
		/// </summary>
		public enum ExchYear
		{
			Exch_2003 = 2003,
			Exch_2007 = 2007,
			Exch_2010 = 2010
		}

		/// <summary>
		/// Target unit for ConvertSeconds; each unit sets both the divisor and the minimum number
		/// of seconds that is converted.
		/// </summary>
		private enum TimeUnit
		{
			Minutes = 0,
			Hours = 1,
			Days = 2
		}

		/// <summary>
		/// Clears the stored name first, so a failed lookup also stops every converter in
		/// ParseProperty from matching. The comparison ignores case, and the table's spelling
		/// rather than propName is stored, so IsCurrentProperty later compares like with like.
		/// </summary>
		public static bool IsContainsToList(string propName)
		{
			currentPropertyName = string.Empty;
			bool found = false;
			foreach (string name in propertyNames)
			{
				if (String.Compare(name, propName, true) == 0)
				{
					found = true;
					currentPropertyName = name;
					break;
				}
			}
			return found;
		}

		/// <summary>
		/// Saves exchYear before the empty check, so even an empty value updates the year that
		/// ParseScheduleTime reads. Converters work on a copy; value is written back only at the
		/// end, or in the three early-return branches, so any exception caught by the outer handler
		/// leaves value exactly as passed in.
		/// </summary>
		public static void ParseProperty(ref string value, ExchYear exchYear)
		{
			exchangeYear = exchYear;
			if (string.IsNullOrEmpty(value))
				return;
			try
			{
				string result = value;
				// Every check below resolves one resource id and compares it with the stored name;
				// a converter runs for each check that matches, in this order, and each one sees
				// the output of any earlier match.
				if (IsCurrentProperty(-1403036532))
					MapBinaryValue(ref result, ResourceStrings.GetString(-1403037119), ResourceStrings.GetString(-1403037099));
				if (IsCurrentProperty(-1403036571))
					MapNumericCode(ref result);
				if (IsCurrentProperty(-1403036607))
					MapBinaryValue(ref result, ResourceStrings.GetString(-1403036117), ResourceStrings.GetString(-1403036101));
				if (IsCurrentProperty(-1403036490))
					ParsePrefixedEntries(ref result);
				if (IsCurrentProperty(-1403041963))
					ParseSpaceSeparatedEntries(ref result);
				if (IsCurrentProperty(-1403043283))
					ParseColonSeparatedValue(ref result);
				if (IsCurrentProperty(-1403042963))
					DescribeFlagsA(ref result);
				if (IsCurrentProperty(-1403042889))
					DescribeFlagsB(ref result);
				if (IsCurrentProperty(-1403043269))
					DescribeFlagsC(ref result);
				if (IsCurrentProperty(-1403042928))
					DescribeFlagsD(ref result);
				// Three different properties (here and in the next two day conversions) share the
				// days conversion, which keeps the value unchanged when it is below one day or not
				// an integer.
				if (IsCurrentProperty(-1403043561))
					ConvertSecondsToDays(ref result);
				if (IsCurrentProperty(-1403042817))
					UnescapeValue(ref result);
				if (IsCurrentProperty(-1403042879))
					ConvertSecondsToDays(ref result);
				if (IsCurrentProperty(-1403043162))
					DescribeFlagsE(ref result);
				if (IsCurrentProperty(-1403043135))
					ConvertSecondsToMinutes(ref result);
				if (IsCurrentProperty(-1403043085))
					ConvertSecondsToDays(ref result);
				if (IsCurrentProperty(-1403043527))
					DescribeFlagsF(ref result);
				// All names in this group hold a weekly schedule as a hex string and go through
				// the same schedule decoding.
				if (IsCurrentProperty(-1403041351) || IsCurrentProperty(-1403041392) || IsCurrentProperty(-1403041422) ||
					IsCurrentProperty(-1403042038) || IsCurrentProperty(-1403043629) || IsCurrentProperty(-1403043700) ||
					IsCurrentProperty(-1403043668) || IsCurrentProperty(-1403041471) || IsCurrentProperty(-1403043664) ||
					IsCurrentProperty(-1403041486) || IsCurrentProperty(-1403043337) || IsCurrentProperty(-1403043417))
				{
					try
					{
						// An odd-length value makes SwapHexPairs index past the end and throw; the
						// empty catch then keeps the unswapped text and decoding still runs on it.
						result = SwapHexPairs(result);
					}
					catch
					{
					}
					// The four resource strings become, in order, the text for an all-F value, the
					// text for an all-0 value, the heading for set intervals and the heading for
					// unset intervals; OutputInfo.Set means RenameProperty prints only the set
					// intervals.
					ParseScheduleTime.Parse(ref result, ResourceStrings.GetString(-1403036672), ResourceStrings.GetString(-1403036655),
						ResourceStrings.GetString(-1403036639), ResourceStrings.GetString(-1403036214), ParseScheduleTime.OutputInfo.Set);
				}
				if (IsCurrentProperty(-1403036201))
					ParseNullSeparatedHex(ref result);
				if (IsCurrentProperty(-1403043260))
					ConvertSecondsToHours(ref result);
				if (IsCurrentProperty(-1403043465))
					ParseColonEntries(ref result);
				// The block-parsing branches return at once and assign even an empty result, so a
				// value too short for ParseInformationBlocks becomes empty instead of being kept
				// by the final non-empty check.
				if (IsCurrentProperty(-1403036191))
				{
					ParseUnnamedBlocks(ref result);
					value = result;
					return;
				}
				if (IsCurrentProperty(-1403043505))
				{
					ParseUnnamedBlocks(ref result);
					value = result;
					return;
				}
				if (IsCurrentProperty(-1403043476))
				{
					ParseGrantedDeniedBlocks(ref result);
					value = result;
					return;
				}
				// These calls ignore the bool result; ConvertSeconds changes result only when the
				// conversion succeeds, so failing values pass through unchanged.
				if (IsCurrentProperty(-1403043758) || IsCurrentProperty(-1403043391))
					ConvertSeconds(ref result, TimeUnit.Minutes);
				if (IsCurrentProperty(-1403043058) || IsCurrentProperty(-1403036440) || IsCurrentProperty(-1403043027))
					ConvertSeconds(ref result, TimeUnit.Days);
				if (IsCurrentProperty(-1403043828))
					HexToText(ref result);
				// Byte counts become whole kilobytes by integer division; for example 5000 becomes
				// 4, and anything below 1024 is replaced by DivideSize's fixed text.
				if (IsCurrentProperty(-1403043809) || IsCurrentProperty(-1403043778) || IsCurrentProperty(-1403043210))
					ConvertSize(ref result, ConvertValue.Bytes, ConvertValue.KBytes);
				if (IsCurrentProperty(-1403043019))
					ConvertSize(ref result, ConvertValue.KBytes, ConvertValue.MBytes);
				if (IsCurrentProperty(-1402995384))
				{
					try
					{
						// The converter is given the original value rather than the working copy
						// and writes its description into result; if it throws, result keeps
						// whatever the earlier steps produced.
						AdSddlConverter.BuildAccessDescription(ServerName, DomainName, value, ref result, false);
					}
					catch (Exception)
					{
					}
				}
				// An empty result keeps the original value, so converters that produce nothing
				// never blank out the input.
				if (!string.IsNullOrEmpty(result))
					value = result;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Resolves the resource string on every call and compares it case-insensitively with the
		/// name stored by IsContainsToList.
		/// </summary>
		private static bool IsCurrentProperty(int nameId)
		{
			return String.Compare(ResourceStrings.GetString(nameId), currentPropertyName, true) == 0;
		}

		/// <summary>
		/// Joins description fragments: the first fragment is used alone, and later fragments are
		/// appended as is, so nextText carries whatever separator the output needs. For example
		/// ("", a, b) gives a, and ("x", a, b) gives x followed by b.
		/// </summary>
		private static string AppendText(string current, string firstText, string nextText)
		{
			return string.IsNullOrEmpty(current) ? firstText : current + nextText;
		}

		/// <summary>
		/// Convert.ToString with base 2 puts the most significant bit first and drops leading
		/// digits, so the loop left-pads with a resource string. Negative values already come back
		/// 32 characters long. The flag methods index the result as a fixed 32-position string, so
		/// position n stands for bit value 2^(31-n): position 31 is 1, 30 is 2 and 27 is 16.
		/// </summary>
		private static string ToBitString(int flags)
		{
			string bits = Convert.ToString(flags, 2);
			while (bits.Length < 32)
				bits = ResourceStrings.GetString(-1403012102) + bits;
			return bits;
		}

		/// <summary>
		/// Replaces one of seven exact code strings with its description; the comparison is
		/// case-sensitive and only the first match applies, and any other value is left untouched.
		/// </summary>
		private static void MapNumericCode(ref string value)
		{
			try
			{
				if (string.IsNullOrEmpty(value))
					return;
				if (String.Compare(value, ResourceStrings.GetString(-1403026748)) == 0)
					value = ResourceStrings.GetString(-1403036260);
				else if (String.Compare(value, ResourceStrings.GetString(-1403026813)) == 0)
					value = ResourceStrings.GetString(-1403036335);
				else if (String.Compare(value, ResourceStrings.GetString(-1403026789)) == 0)
					value = ResourceStrings.GetString(-1403036383);
				else if (String.Compare(value, ResourceStrings.GetString(-1403020243)) == 0)
					value = ResourceStrings.GetString(-1403035925);
				else if (String.Compare(value, ResourceStrings.GetString(-1403053482)) == 0)
					value = ResourceStrings.GetString(-1403036009);
				else if (String.Compare(value, ResourceStrings.GetString(-1403053466)) == 0)
					value = ResourceStrings.GetString(-1403036088);
				else if (String.Compare(value, ResourceStrings.GetString(-1403012102)) == 0)
					value = ResourceStrings.GetString(-1403036036);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Replaces one code with zeroText and another with oneText; any other non-empty value is
		/// written back unchanged.
		/// </summary>
		private static void MapBinaryValue(ref string value, string zeroText, string oneText)
		{
			string result = value;
			try
			{
				if (!string.IsNullOrEmpty(value))
				{
					if (String.Compare(value, ResourceStrings.GetString(-1403012102)) == 0)
						result = zeroText;
					else if (String.Compare(value, ResourceStrings.GetString(-1403026748)) == 0)
						result = oneText;
					value = result;
				}
			}
			catch
			{
				value = result;
			}
		}

		/// <summary>
		/// Formats a semicolon-separated list in which each entry starts with one of five
		/// recognised prefixes, each accepted in two spellings. The prefix is normalised to one
		/// spelling and the rest is described by DescribeEntryFields. An entry with an unknown
		/// prefix returns straight away, so the whole value stays unchanged even if earlier entries
		/// were recognised.
		/// </summary>
		private static void ParsePrefixedEntries(ref string value)
		{
			string entryValue = string.Empty;
			string result = string.Empty;
			try
			{
				string[] entries = value.Split(new char[] { ';' });
				if (entries != null && entries.Length != 0)
				{
					string prefix = string.Empty;
					string described = string.Empty;
					for (int i = 0; i < entries.Length; i++)
					{
						// Empty pieces from doubled or trailing semicolons are skipped before
						// trimming.
						if (string.IsNullOrEmpty(entries[i]))
							continue;
						entries[i] = entries[i].Trim();
						if (entries[i].StartsWith(ResourceStrings.GetString(-1403035699)) || entries[i].StartsWith(ResourceStrings.GetString(-1403035711)))
						{
							prefix = ResourceStrings.GetString(-1403035699);
							// The number of characters removed differs between the two spellings
							// of each prefix, so the long and short forms both leave only the
							// field text.
							entryValue = entries[i].StartsWith(ResourceStrings.GetString(-1403035711)) ? entries[i].Remove(0, 6) : entries[i].Remove(0, 5);
						}
						else if (entries[i].StartsWith(ResourceStrings.GetString(-1403035694)) || entries[i].StartsWith(ResourceStrings.GetString(-1403035671)))
						{
							prefix = ResourceStrings.GetString(-1403035694);
							entryValue = entries[i].StartsWith(ResourceStrings.GetString(-1403035671)) ? entries[i].Remove(0, 5) : entries[i].Remove(0, 4);
						}
						else if (entries[i].StartsWith(ResourceStrings.GetString(-1403035651)) || entries[i].StartsWith(ResourceStrings.GetString(-1403035664)))
						{
							prefix = ResourceStrings.GetString(-1403035651);
							entryValue = entries[i].StartsWith(ResourceStrings.GetString(-1403035664)) ? entries[i].Remove(0, 5) : entries[i].Remove(0, 4);
						}
						else if (entries[i].StartsWith(ResourceStrings.GetString(-1403035772)) || entries[i].StartsWith(ResourceStrings.GetString(-1403035750)))
						{
							prefix = ResourceStrings.GetString(-1403035772);
							entryValue = entries[i].StartsWith(ResourceStrings.GetString(-1403035750)) ? entries[i].Remove(0, 4) : entries[i].Remove(0, 3);
						}
						else if (entries[i].StartsWith(ResourceStrings.GetString(-1403035759)) || entries[i].StartsWith(ResourceStrings.GetString(-1403035740)))
						{
							prefix = ResourceStrings.GetString(-1403035759);
							entryValue = entries[i].StartsWith(ResourceStrings.GetString(-1403035740)) ? entries[i].Remove(0, 5) : entries[i].Remove(0, 4);
						}
						else
						{
							return;
						}

						// An entry whose description is empty adds nothing to the output; its
						// prefix is then overwritten by the next entry.
						described = DescribeEntryFields(entryValue);
						if (!string.IsNullOrEmpty(described))
						{
							result = result + ResourceStrings.GetString(-1403001622) + prefix + ResourceStrings.GetString(-1403011736) + described + ResourceStrings.GetString(-1403014022);
							prefix = string.Empty;
							described = string.Empty;
						}
					}
					// If no entry produced text, value is kept; the catch below instead sets value
					// to the last stripped entry text.
					if (!string.IsNullOrEmpty(result))
						value = result;
				}
			}
			catch
			{
				value = entryValue;
			}
		}

		/// <summary>
		/// Splits an entry on the section sign and describes only fields 1, 2 and 9 (zero-based).
		/// Fields 1 and 2 each map to one of two texts depending on whether they match one code,
		/// ignoring case. Field 9 maps to one of seven texts and otherwise adds nothing. Each text
		/// present is followed by the same separator. With fewer than ten fields the ninth text
		/// stays empty, and an entry with none of these fields returns an empty string, which the
		/// caller skips.
		/// </summary>
		private static string DescribeEntryFields(string entry)
		{
			string first = string.Empty;
			string second = string.Empty;
			string ninth = string.Empty;
			if (!string.IsNullOrEmpty(entry))
			{
				string[] fields = entry.Split(new char[] { '§' });
				if (fields != null)
				{
					for (int i = 0; i < fields.Length; i++)
					{
						if (i == 1 && !string.IsNullOrEmpty(fields[i]))
						{
							first = String.Compare(fields[i], ResourceStrings.GetString(-1403026748), true) == 0
								? ResourceStrings.GetString(-1403059977)
								: ResourceStrings.GetString(-1403035720);
						}
						if (i == 2 && !string.IsNullOrEmpty(fields[i]))
						{
							second = String.Compare(fields[i], ResourceStrings.GetString(-1403026748), true) == 0
								? ResourceStrings.GetString(-1403035829)
								: ResourceStrings.GetString(-1403035804);
						}
						if (i == 9 && !string.IsNullOrEmpty(fields[i]))
						{
							if (String.Compare(fields[i], ResourceStrings.GetString(-1403012102), true) == 0)
								ninth = ResourceStrings.GetString(-1403035873);
							else if (String.Compare(fields[i], ResourceStrings.GetString(-1403026748), true) == 0)
								ninth = ResourceStrings.GetString(-1403037467);
							else if (String.Compare(fields[i], ResourceStrings.GetString(-1403026813), true) == 0)
								ninth = ResourceStrings.GetString(-1403037621);
							else if (String.Compare(fields[i], ResourceStrings.GetString(-1403026789), true) == 0)
								ninth = ResourceStrings.GetString(-1403037638);
							else if (String.Compare(fields[i], ResourceStrings.GetString(-1403020243), true) == 0)
								ninth = ResourceStrings.GetString(-1403037287);
							else if (String.Compare(fields[i], ResourceStrings.GetString(-1403053482), true) == 0)
								ninth = ResourceStrings.GetString(-1403037439);
							else if (String.Compare(fields[i], ResourceStrings.GetString(-1403053458), true) == 0)
								ninth = ResourceStrings.GetString(-1403036933);
						}
					}
					return (string.IsNullOrEmpty(first) ? string.Empty : first + ResourceStrings.GetString(-1403015303)) +
						(string.IsNullOrEmpty(second) ? string.Empty : second + ResourceStrings.GetString(-1403015303)) +
						(string.IsNullOrEmpty(ninth) ? string.Empty : ninth + ResourceStrings.GetString(-1403015303));
				}
			}
			// Reached only for a null or empty entry, because Split always returns an array.
			return entry;
		}

		/// <summary>
		/// A non-integer value is left unchanged and zero gets its own text. For any other value
		/// every tested position adds exactly one of two texts, set or clear, so the output always
		/// lists all tested positions. Positions 8, 24 and 31 are never read.
		/// </summary>
		private static void DescribeFlagsA(ref string value)
		{
			string original = value;
			string result = string.Empty;
			try
			{
				int flags;
				if (string.IsNullOrEmpty(value) || !int.TryParse(value, out flags))
					return;
				if (flags == 0)
				{
					value = ResourceStrings.GetString(-1403037079);
					return;
				}
				string bits = ToBitString(flags);

				// Position 5 is bit value 2^26; the first three pairs cover positions 5, 6 and 7,
				// that is 2^26, 2^25 and 2^24.
				result = bits[5] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403037122), ResourceStrings.GetString(-1403037183))
					: AppendText(result, ResourceStrings.GetString(-1403036673), ResourceStrings.GetString(-1403036735));
				result = bits[6] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403036746), ResourceStrings.GetString(-1403036769))
					: AppendText(result, ResourceStrings.GetString(-1403036917), ResourceStrings.GetString(-1403036845));
				result = bits[7] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403038528), ResourceStrings.GetString(-1403036891))
					: AppendText(result, ResourceStrings.GetString(-1403038563), ResourceStrings.GetString(-1403038495));
				result = bits[9] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403038616), ResourceStrings.GetString(-1403038533))
					: AppendText(result, ResourceStrings.GetString(-1403038263), ResourceStrings.GetString(-1403038693));

				result = bits[10] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403038281), ResourceStrings.GetString(-1403038215))
					: AppendText(result, ResourceStrings.GetString(-1403038081), ResourceStrings.GetString(-1403038045));
				// Positions 12 and, below, 13 use the same pair of texts, so they read alike in
				// the output and are told apart only by their place in their groups.
				result = bits[12] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403038424), ResourceStrings.GetString(-1403038345))
					: AppendText(result, ResourceStrings.GetString(-1403038066), ResourceStrings.GetString(-1403037985));
				// Group separator, added whatever the bits are, so the groups keep fixed places in
				// the text.
				result += ResourceStrings.GetString(-1403019095);

				result = bits[11] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403037702), ResourceStrings.GetString(-1403038147))
					: AppendText(result, ResourceStrings.GetString(-1403037832), ResourceStrings.GetString(-1403037763));
				result = bits[13] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403038424), ResourceStrings.GetString(-1403038345))
					: AppendText(result, ResourceStrings.GetString(-1403038066), ResourceStrings.GetString(-1403037985));
				result += ResourceStrings.GetString(-1403019095);

				// From here positions 14 to 23 and then 25 to 30 are described one by one, down to
				// bit value 2 at position 30.
				result = bits[14] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403039512), ResourceStrings.GetString(-1403037895))
					: AppendText(result, ResourceStrings.GetString(-1403039667), ResourceStrings.GetString(-1403039587));
				result = bits[15] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403039722), ResourceStrings.GetString(-1403039617))
					: AppendText(result, ResourceStrings.GetString(-1403039253), ResourceStrings.GetString(-1403039693));
				result = bits[16] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403039326), ResourceStrings.GetString(-1403039355))
					: AppendText(result, ResourceStrings.GetString(-1403039389), ResourceStrings.GetString(-1403039419));
				result = bits[17] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403039446), ResourceStrings.GetString(-1403039485))
					: AppendText(result, ResourceStrings.GetString(-1403039009), ResourceStrings.GetString(-1403039433));
				result = bits[18] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403039097), ResourceStrings.GetString(-1403038999))
					: AppendText(result, ResourceStrings.GetString(-1403039166), ResourceStrings.GetString(-1403039065));
				result = bits[19] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403039229), ResourceStrings.GetString(-1403039133))
					: AppendText(result, ResourceStrings.GetString(-1403038782), ResourceStrings.GetString(-1403039195));
				result = bits[20] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403038835), ResourceStrings.GetString(-1403038747))
					: AppendText(result, ResourceStrings.GetString(-1403038788), ResourceStrings.GetString(-1403038825));
				result = bits[21] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403038875), ResourceStrings.GetString(-1403038905))
					: AppendText(result, ResourceStrings.GetString(-1403038944), ResourceStrings.GetString(-1403038971));
				result = bits[22] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403081503), ResourceStrings.GetString(-1403081535))
					: AppendText(result, ResourceStrings.GetString(-1403081568), ResourceStrings.GetString(-1403081597));
				result = bits[23] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403081612), ResourceStrings.GetString(-1403081661))
					: AppendText(result, ResourceStrings.GetString(-1403081251), ResourceStrings.GetString(-1403081685));
				result = bits[25] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403081327), ResourceStrings.GetString(-1403081231))
					: AppendText(result, ResourceStrings.GetString(-1403081392), ResourceStrings.GetString(-1403081293));
				result = bits[26] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403081446), ResourceStrings.GetString(-1403081357))
					: AppendText(result, ResourceStrings.GetString(-1403081009), ResourceStrings.GetString(-1403081433));
				result = bits[27] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403080962), ResourceStrings.GetString(-1403080999))
					: AppendText(result, ResourceStrings.GetString(-1403081041), ResourceStrings.GetString(-1403081079));
				result = bits[28] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403081122), ResourceStrings.GetString(-1403081033))
					: AppendText(result, ResourceStrings.GetString(-1403081101), ResourceStrings.GetString(-1403081109));
				result = bits[29] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403081181), ResourceStrings.GetString(-1403081187))
					: AppendText(result, ResourceStrings.GetString(-1403080722), ResourceStrings.GetString(-1403080757));
				result = bits[30] == '1'
					? AppendText(result, ResourceStrings.GetString(-1403080803), ResourceStrings.GetString(-1403080713))
					: AppendText(result, ResourceStrings.GetString(-1403080888), ResourceStrings.GetString(-1403080795));
				value = result;
			}
			catch
			{
				value = original;
			}
		}

		/// <summary>
		/// Describes only the flags at positions 27, 28 and 31, that is values 16, 8 and 1. For
		/// example 17 produces the texts for 16 and 1, while 4 sets none of them and gets the
		/// fallback text. Non-integer input is left as it is.
		/// </summary>
		private static void DescribeFlagsB(ref string value)
		{
			string original = value;
			string result = string.Empty;
			try
			{
				int flags;
				if (string.IsNullOrEmpty(value) || !int.TryParse(value, out flags))
					return;
				if (flags == 0)
				{
					value = ResourceStrings.GetString(-1403080879);
					return;
				}
				string bits = ToBitString(flags);
				if (bits[27] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403080899), ResourceStrings.GetString(-1403080953));
				if (bits[28] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403082598), ResourceStrings.GetString(-1403082539));
				if (bits[31] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403082745), ResourceStrings.GetString(-1403082683));
				value = !string.IsNullOrEmpty(result) ? result : ResourceStrings.GetString(-1403082293);
			}
			catch
			{
				value = original;
			}
		}

		/// <summary>
		/// Tests positions 7, 8, 9 and 10 (values 16777216, 8388608, 4194304 and 2097152) and 29
		/// and 30 (values 4 and 2). A non-zero value with none of these bits, such as 1, gets the
		/// fallback text.
		/// </summary>
		private static void DescribeFlagsC(ref string value)
		{
			string original = value;
			string result = string.Empty;
			try
			{
				int flags;
				if (string.IsNullOrEmpty(value) || !int.TryParse(value, out flags))
					return;
				if (flags == 0)
				{
					value = ResourceStrings.GetString(-1403082093);
					return;
				}
				string bits = ToBitString(flags);
				if (bits[7] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403082179), ResourceStrings.GetString(-1403082133));
				if (bits[8] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403081905), ResourceStrings.GetString(-1403081743));
				if (bits[9] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403083524), ResourceStrings.GetString(-1403081969));
				if (bits[10] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403083753), ResourceStrings.GetString(-1403083665));
				if (bits[29] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403083378), ResourceStrings.GetString(-1403083327));
				if (bits[30] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403083398), ResourceStrings.GetString(-1403083359));
				value = !string.IsNullOrEmpty(result) ? result : ResourceStrings.GetString(-1403083463);
			}
			catch
			{
				value = original;
			}
		}

		/// <summary>
		/// Tests only position 18 (value 8192) and position 31 (value 1); for example 8193 gives
		/// both texts and 2 gives the fallback text.
		/// </summary>
		private static void DescribeFlagsD(ref string value)
		{
			string original = value;
			string result = string.Empty;
			try
			{
				int flags;
				if (string.IsNullOrEmpty(value) || !int.TryParse(value, out flags))
					return;
				if (flags == 0)
				{
					value = ResourceStrings.GetString(-1403082241);
					return;
				}
				string bits = ToBitString(flags);
				if (bits[18] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403082428), ResourceStrings.GetString(-1403082338));
				if (bits[31] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403082034), ResourceStrings.GetString(-1403082484));
				value = !string.IsNullOrEmpty(result) ? result : ResourceStrings.GetString(-1403081998);
			}
			catch
			{
				value = original;
			}
		}

		/// <summary>
		/// Tests positions 12 to 15 (524288 down to 65536), 19 to 22 (4096 down to 512), 25 (64)
		/// and 27 to 31 (16 down to 1). Position 21 (value 1024) is inverted: its text is added
		/// when that bit is clear. As a result the fallback text appears only when 1024 is set and
		/// none of the other tested bits are, for example for 1024 itself.
		/// </summary>
		private static void DescribeFlagsE(ref string value)
		{
			string original = value;
			string result = string.Empty;
			try
			{
				int flags;
				if (string.IsNullOrEmpty(value) || !int.TryParse(value, out flags))
					return;
				if (flags == 0)
				{
					value = ResourceStrings.GetString(-1403083171);
					return;
				}
				string bits = ToBitString(flags);
				if (bits[12] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403083208), ResourceStrings.GetString(-1403083255));
				if (bits[13] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403082850), ResourceStrings.GetString(-1403082771));
				if (bits[14] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403082919), ResourceStrings.GetString(-1403082827));
				if (bits[15] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403082999), ResourceStrings.GetString(-1403082881));
				if (bits[19] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403082959), ResourceStrings.GetString(-1403082987));
				if (bits[20] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403084672), ResourceStrings.GetString(-1403084561));
				// Inverted test: this text marks the absence of bit value 1024.
				if (bits[21] == '0')
					result = AppendText(result, ResourceStrings.GetString(-1403084690), ResourceStrings.GetString(-1403084617));
				if (bits[22] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403084782), ResourceStrings.GetString(-1403084789));
				if (bits[25] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403084341), ResourceStrings.GetString(-1403084737));
				if (bits[27] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403084406), ResourceStrings.GetString(-1403084327));
				if (bits[28] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403084451), ResourceStrings.GetString(-1403084383));
				if (bits[29] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403084528), ResourceStrings.GetString(-1403084421));
				if (bits[30] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403084076), ResourceStrings.GetString(-1403084085));
				if (bits[31] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403084157), ResourceStrings.GetString(-1403084061));
				value = !string.IsNullOrEmpty(result) ? result : ResourceStrings.GetString(-1403084123);
			}
			catch
			{
				value = original;
			}
		}

		/// <summary>
		/// Position 30 (value 2) is tested first and assigns rather than appends, so when set its
		/// text always opens the output. The remaining fragments follow in code order, not bit
		/// order: positions 10, 11, 14, 29, 27, 26, 25, 13. For example 6 gives the position-30
		/// text and then the position-29 text.
		/// </summary>
		private static void DescribeFlagsF(ref string value)
		{
			string original = value;
			string result = string.Empty;
			try
			{
				int flags;
				if (string.IsNullOrEmpty(value) || !int.TryParse(value, out flags))
					return;
				if (flags == 0)
				{
					value = ResourceStrings.GetString(-1403084177);
					return;
				}
				string bits = ToBitString(flags);
				if (bits[30] == '1')
					result = ResourceStrings.GetString(-1403084275);
				if (bits[10] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403084232), ResourceStrings.GetString(-1403084268));
				if (bits[11] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403083782), ResourceStrings.GetString(-1403083810));
				if (bits[14] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403083855), ResourceStrings.GetString(-1403083880));
				if (bits[29] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403084030), ResourceStrings.GetString(-1403083928));
				if (bits[27] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403077409), ResourceStrings.GetString(-1403083970));
				if (bits[26] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403077487), ResourceStrings.GetString(-1403077378));
				if (bits[25] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403077621), ResourceStrings.GetString(-1403077566));
				if (bits[13] == '1')
					result = AppendText(result, ResourceStrings.GetString(-1403077164), ResourceStrings.GetString(-1403077582));
				value = !string.IsNullOrEmpty(result) ? result : ResourceStrings.GetString(-1403077128);
			}
			catch
			{
				value = original;
			}
		}

		/// <summary>
		/// Delegates to CharacterEscaper.UnescapeString; if it throws, the original text is kept.
		/// </summary>
		private static void UnescapeValue(ref string value)
		{
			string result = value;
			try
			{
				if (!string.IsNullOrEmpty(value))
				{
					result = CharacterEscaper.UnescapeString(result);
					value = result;
				}
			}
			catch
			{
				value = result;
			}
		}

		/// <summary>
		/// Thin wrappers that fix the unit for ConvertSecondsOrKeep.
		/// </summary>
		private static void ConvertSecondsToDays(ref string value)
		{
			ConvertSecondsOrKeep(ref value, TimeUnit.Days);
		}

		private static void ConvertSecondsToHours(ref string value)
		{
			ConvertSecondsOrKeep(ref value, TimeUnit.Hours);
		}

		private static void ConvertSecondsToMinutes(ref string value)
		{
			ConvertSecondsOrKeep(ref value, TimeUnit.Minutes);
		}

		/// <summary>
		/// ConvertSeconds writes value only when it succeeds, so the restore here, and the one in
		/// the catch, both leave a failing value as it was.
		/// </summary>
		private static void ConvertSecondsOrKeep(ref string value, TimeUnit unit)
		{
			string original = value;
			try
			{
				if (!string.IsNullOrEmpty(value) && !ConvertSeconds(ref value, unit))
					value = original;
			}
			catch
			{
				value = original;
			}
		}

		/// <summary>
		/// Integer seconds are converted by truncating division and only when at least one whole
		/// unit is present. For example 5400 to hours gives 1, while 59 to minutes returns false
		/// and leaves value alone. Negative numbers are always below the threshold and so are never
		/// converted.
		/// </summary>
		private static bool ConvertSeconds(ref string value, TimeUnit unit)
		{
			if (string.IsNullOrEmpty(value))
				return false;
			int seconds;
			if (!int.TryParse(value, out seconds))
				return false;
			if (unit == TimeUnit.Minutes)
			{
				if (seconds < 60)
					return false;
				seconds /= 60;
			}
			else if (unit == TimeUnit.Hours)
			{
				if (seconds < 3600)
					return false;
				seconds /= 3600;
			}
			else if (unit == TimeUnit.Days)
			{
				if (seconds < 86400)
					return false;
				seconds /= 86400;
			}
			value = seconds.ToString();
			return true;
		}

		/// <summary>
		/// Unescapes the value and drops one of two optional leading markers. The first marker is
		/// compared ignoring case, removed by a fixed six characters and remembered as a trailing
		/// suffix text; the second is one character. Up to three parts split on colon or semicolon
		/// are then labelled. Parts are taken by position, so ::x labels only the third part, and
		/// anything after the third part is ignored.
		/// </summary>
		private static void ParseColonSeparatedValue(ref string value)
		{
			string result = value;
			string first = string.Empty;
			string suffix = string.Empty;
			string second = string.Empty;
			string third = string.Empty;
			try
			{
				if (!string.IsNullOrEmpty(value))
				{
					result = CharacterEscaper.UnescapeString(result);
					if (result.StartsWith(ResourceStrings.GetString(-1403083023), StringComparison.OrdinalIgnoreCase))
					{
						suffix = ResourceStrings.GetString(-1403083134);
						result = result.Remove(0, 6);
					}
					if (result.StartsWith(ResourceStrings.GetString(-1403018663)))
						result = result.Remove(0, 1);
					string[] parts = result.Split(new char[] { ':', ';' });
					for (int i = 0; i < parts.Length; i++)
					{
						if (string.IsNullOrEmpty(parts[i]))
							continue;
						if (i == 0)
							first = ResourceStrings.GetString(-1403083097) + parts[i] + ResourceStrings.GetString(-1403015303);
						else if (i == 1)
							second = ResourceStrings.GetString(-1403083080) + parts[i] + ResourceStrings.GetString(-1403015303);
						else if (i == 2)
							third = ResourceStrings.GetString(-1403083192) + parts[i] + ResourceStrings.GetString(-1403015303);
					}
					// The slot separators are always written, so missing parts leave adjacent
					// separators in the text; a result that trims to nothing keeps the original
					// value.
					result = first + ResourceStrings.GetString(-1403017152) + second + ResourceStrings.GetString(-1403017152) + third +
						(string.IsNullOrEmpty(suffix) ? string.Empty : ResourceStrings.GetString(-1403017152) + suffix);
					if (!string.IsNullOrEmpty(result.Trim()))
						value = result;
				}
			}
			catch
			{
				// The catch writes back result, which by then may already be unescaped or partly
				// rebuilt.
				value = result;
			}
		}

		/// <summary>
		/// Unescapes the value and splits it into semicolon entries of colon-separated parts. Part
		/// 0 is ignored, part 1 chooses one of two state texts depending on whether it equals one
		/// code, part 2 is the name, and parts 3 and later are joined under one label. Each entry
		/// is then written as name, state and rest inside the same delimiters that the other list
		/// formatters use.
		/// </summary>
		private static void ParseColonEntries(ref string value)
		{
			string result = value;
			string entryText = string.Empty;
			try
			{
				result = CharacterEscaper.UnescapeString(value);
				string[] entries = result.Split(new char[] { ';' });
				result = string.Empty;
				for (int i = 0; i < entries.Length; i++)
				{
					string state = string.Empty;
					string name = string.Empty;
					string rest = string.Empty;
					// Every piece of the semicolon split is formatted, including empty ones from a
					// trailing semicolon, which then yield an entry with empty name and rest.
					string[] parts = entries[i].Split(new char[] { ':' });
					for (int j = 1; j < parts.Length; j++)
					{
						if (j == 1)
							state = ResourceStrings.GetString(-1403077228) + (parts[j] == ResourceStrings.GetString(-1403012102) ? ResourceStrings.GetString(-1403077296) : ResourceStrings.GetString(-1403077311));
						else if (j == 2)
							name = ResourceStrings.GetString(-1403077278) + parts[j];
						else if (!string.IsNullOrEmpty(parts[j]))
							rest = string.IsNullOrEmpty(rest) ? parts[j] : rest + ResourceStrings.GetString(-1403022632) + parts[j];
					}
					if (!string.IsNullOrEmpty(rest))
						rest = ResourceStrings.GetString(-1403077364) + rest;
					entryText = ResourceStrings.GetString(-1403001622) + name + ResourceStrings.GetString(-1403022632) + state +
						ResourceStrings.GetString(-1403022632) + rest + ResourceStrings.GetString(-1403014022);
					if (!string.IsNullOrEmpty(entryText))
						result += entryText;
				}
				// Only the last entry's text is checked; value is replaced by the joined result of
				// all entries. Any exception leaves value untouched.
				if (!string.IsNullOrEmpty(entryText))
					value = result;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Converts a whole-number size between units, stepping by 1024 per unit. Equal units
		/// return true without touching value. Non-numeric input returns false and leaves value
		/// alone. Downward steps multiply and upward steps divide, so 3 MBytes to KBytes gives 3072
		/// and 3072 KBytes to MBytes gives 3.
		/// </summary>
		private static bool ConvertSize(ref string value, ConvertValue from, ConvertValue to)
		{
			if (from == to)
				return true;
			if (string.IsNullOrEmpty(value))
				return false;
			long size;
			if (!long.TryParse(value, out size))
				return false;
			try
			{
				switch (from)
				{
					case ConvertValue.Bytes:
						switch (to)
						{
							case ConvertValue.KBytes:
								return DivideSize(ref value, size, 1024L);
							case ConvertValue.MBytes:
								return DivideSize(ref value, size, 1048576L);
							case ConvertValue.GBytes:
								return DivideSize(ref value, size, 1073741824L);
							default:
								return false;
						}
					case ConvertValue.KBytes:
						switch (to)
						{
							case ConvertValue.Bytes:
								return MultiplySize(ref value, size, 1024L);
							case ConvertValue.MBytes:
								return DivideSize(ref value, size, 1024L);
							case ConvertValue.GBytes:
								return DivideSize(ref value, size, 1048576L);
							default:
								return false;
						}
					case ConvertValue.MBytes:
						switch (to)
						{
							case ConvertValue.Bytes:
								return MultiplySize(ref value, size, 1048576L);
							case ConvertValue.KBytes:
								return MultiplySize(ref value, size, 1024L);
							case ConvertValue.GBytes:
								return DivideSize(ref value, size, 1024L);
							default:
								return false;
						}
					case ConvertValue.GBytes:
						switch (to)
						{
							case ConvertValue.Bytes:
								return MultiplySize(ref value, size, 1073741824L);
							case ConvertValue.KBytes:
								return MultiplySize(ref value, size, 1048576L);
							case ConvertValue.MBytes:
								return MultiplySize(ref value, size, 1024L);
							default:
								return false;
						}
					default:
						return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Division truncates, for example 1536 bytes to kilobytes gives 1. A size below the
		/// divisor, which includes every negative size, is replaced by a fixed resource text rather
		/// than kept, and false is returned.
		/// </summary>
		private static bool DivideSize(ref string value, long size, long divisor)
		{
			if (size < divisor)
			{
				value = ResourceStrings.GetString(-1403012102);
				return false;
			}
			value = (size / divisor).ToString();
			return true;
		}

		/// <summary>
		/// Checked multiplication turns a long overflow into an exception; the catch then returns
		/// false and value keeps its old text.
		/// </summary>
		private static bool MultiplySize(ref string value, long size, long factor)
		{
			try
			{
				value = checked(size * factor).ToString();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Decodes an even-length string of hex pairs, each pair becoming one character with that
		/// code: 4142 gives AB. An odd-length value produces no text and stays unchanged, and an
		/// invalid pair throws into the empty catch before value is assigned.
		/// </summary>
		private static void HexToText(ref string value)
		{
			if (string.IsNullOrEmpty(value))
				return;
			try
			{
				string text = string.Empty;
				if (value.Length % 2 == 0)
				{
					for (int i = 1; i < value.Length; i += 2)
					{
						string pair = value.Substring(i - 1, 2);
						text += Convert.ToChar(Convert.ToInt32(pair, 16)).ToString();
					}
				}
				if (!string.IsNullOrEmpty(text))
					value = text;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Swaps the digits in each pair, decodes the pairs to characters and splits the text on
		/// NUL characters. Each non-empty segment has one resource substring replaced by another,
		/// is trimmed, wrapped in delimiters and followed by a separator. value is assigned only
		/// after every step succeeds, so any exception, such as a pair that is not hex, leaves it
		/// unchanged.
		/// </summary>
		private static void ParseNullSeparatedHex(ref string value)
		{
			string result = value;
			try
			{
				string swapped = SwapHexPairs(result);
				if (!string.IsNullOrEmpty(swapped))
					result = swapped;
				if (string.IsNullOrEmpty(result))
					return;

				string text = string.Empty;
				for (int i = 0; i < result.Length; i += 2)
				{
					string pair = result[i].ToString() + (i + 1 > result.Length ? string.Empty : result[i + 1].ToString());
					text += Convert.ToChar(byte.Parse(pair, System.Globalization.NumberStyles.HexNumber)).ToString();
				}

				if (!string.IsNullOrEmpty(text))
				{
					string[] parts = text.Split(new char[] { '\0' });
					result = text;
					if (parts != null && parts.Length != 0)
					{
						result = string.Empty;
						for (int i = 0; i < parts.Length; i++)
						{
							if (string.IsNullOrEmpty(parts[i]))
								continue;
							result = result + ResourceStrings.GetString(-1403001622) +
								parts[i].Replace(ResourceStrings.GetString(-1403015303), ResourceStrings.GetString(-1403041857)).Trim() +
								ResourceStrings.GetString(-1403014022);
							result += ResourceStrings.GetString(-1403026281);
						}
					}
				}
				value = result;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Parses a hex structure into four InformationBlock regions and prints them as two groups.
		/// After the pair swap, data of 112 hex digits or fewer gives an empty result. The caller
		/// then blanks the property, because those branches return directly.
		/// </summary>
		private static string ParseInformationBlocks(informationBlockAccessNames grantedAccess, informationBlockAccessNames deniedAccess, string hexValue)
		{
			string result;
			string data = hexValue;
			try
			{
				int minLength = 112;
				data = SwapHexPairs(hexValue);
				if (string.IsNullOrEmpty(data))
					return hexValue;
				if (data.Length <= minLength)
					return string.Empty;

				// Region starts are single hex pairs at positions 0, 8, 16, 24 and 40, doubled to
				// turn a byte offset into a hex-digit offset; for example 1C is 28 bytes, which is
				// position 56.
				int offset0 = int.Parse(data.Substring(0, 2), System.Globalization.NumberStyles.HexNumber) * 2;
				int offset1 = int.Parse(data.Substring(8, 2), System.Globalization.NumberStyles.HexNumber) * 2;
				int offset2 = int.Parse(data.Substring(16, 2), System.Globalization.NumberStyles.HexNumber) * 2;
				int offset3 = int.Parse(data.Substring(24, 2), System.Globalization.NumberStyles.HexNumber) * 2;
				int endOffset = int.Parse(data.Substring(40, 2), System.Globalization.NumberStyles.HexNumber) * 2;

				List<InformationBlock> blocks = new List<InformationBlock>();
				// Each region runs from its own start to the next start. The first two regions use
				// 40-digit entries and the last two use 24-digit entries, and the regions are
				// labelled alternately with deniedAccess and grantedAccess. Starts out of order or
				// beyond the data make the constructor throw, and the catch then returns the
				// swapped data.
				blocks.Add(new InformationBlock(InformationBlock.BlockKind.Granted, deniedAccess, offset0, offset1 - offset0, 40, data));
				blocks.Add(new InformationBlock(InformationBlock.BlockKind.Granted, grantedAccess, offset1, offset2 - offset1, 40, data));
				blocks.Add(new InformationBlock(InformationBlock.BlockKind.Denied, deniedAccess, offset2, offset3 - offset2, 24, data));
				blocks.Add(new InformationBlock(InformationBlock.BlockKind.Denied, grantedAccess, offset3, endOffset - offset3, 24, data));

				StringBuilder text = new StringBuilder();
				string[] parts = new string[] { string.Empty, string.Empty, string.Empty, string.Empty };
				int index = 0;
				foreach (InformationBlock block in blocks)
				{
					// StartOffset positions of entries are offsets into the whole data string, not
					// into the region's slice.
					for (int i = 0; i < block.Entries().Count; i++)
					{
						InformationBlock.BlockEntry entry = block.Entries()[i];
						if (block.Kind() == InformationBlock.BlockKind.Granted)
						{
							data.Substring(entry.StartOffset(), entry.ValueCount() * 8);
							string firstValue = string.Empty;
							string entryText = string.Empty;
							// Values are 8 hex digits each from StartOffset. The first is kept as
							// firstValue, and each later value is printed alone or followed by
							// firstValue, depending on whether the value at StartOffset matches a
							// marker. For example a ValueCount of 3 prints the values at
							// StartOffset+8 and StartOffset+16.
							for (int j = 0; j < entry.ValueCount(); j++)
							{
								if (j == 0)
								{
									firstValue = HexBytesToDecimal(data.Substring(entry.StartOffset(), 8));
								}
								else if (String.Compare(data.Substring(entry.StartOffset(), 8), ResourceStrings.GetString(-1403077347), true) == 0)
								{
									entryText = entryText + ResourceStrings.GetString(-1403001622) +
										HexBytesToDecimal(data.Substring(entry.StartOffset() + j * 8, 8)) + ResourceStrings.GetString(-1403014022);
								}
								else
								{
									entryText = entryText + ResourceStrings.GetString(-1403001622) +
										HexBytesToDecimal(data.Substring(entry.StartOffset() + j * 8, 8)) + ResourceStrings.GetString(-1403019119) +
										firstValue + ResourceStrings.GetString(-1403077332);
								}
							}
							if (!string.IsNullOrEmpty(entryText))
								text.Append(entryText);
						}
						else if (block.Kind() == InformationBlock.BlockKind.Denied)
						{
							string entryText = string.Empty;
							for (int j = 0; j < entry.ValueCount(); j++)
							{
								// Reads pairs from StartOffset, skipping one leading marker pair,
								// until the next marker pair or the end of data, then decodes them
								// as characters with HexToText. Every pass of the j loop starts
								// from the same StartOffset, so the entry's text is that single
								// run.
								StringBuilder bytes = new StringBuilder();
								int position = entry.StartOffset();
								bytes.Append(data, position, 2);
								if (String.Compare(bytes.ToString(), ResourceStrings.GetString(-1403077339), true) == 0)
									position += 2;
								bytes.Length = 0;
								for (int k = position; k < data.Length; k += 2)
								{
									if (String.Compare(data.Substring(k, 2), ResourceStrings.GetString(-1403077339), true) == 0)
										break;
									bytes.Append(data, k, 2);
								}
								entryText = bytes.ToString();
								HexToText(ref entryText);
								if (!string.IsNullOrEmpty(entryText))
									entryText = ResourceStrings.GetString(-1403001622) + entryText + ResourceStrings.GetString(-1403014022);
							}
							if (!string.IsNullOrEmpty(entryText))
								text.Append(entryText);
						}
					}
					// parts keeps block order: index advances for every block, and text is cleared
					// only when something was stored, so an empty block leaves its slot empty.
					if (!string.IsNullOrEmpty(text.ToString()))
					{
						parts[index] = text.ToString();
						text.Length = 0;
					}
					index++;
				}

				text.Length = 0;
				// Slots 0 and 2, the regions labelled with deniedAccess, form the first group and
				// slots 1 and 3 the second. Each group gets the access name and delimiters unless
				// that name is None, as in ParseUnnamedBlocks.
				if (!string.IsNullOrEmpty(parts[0] + parts[2]))
				{
					text.Append(deniedAccess == informationBlockAccessNames.None
						? parts[0] + parts[2]
						: deniedAccess.ToString() + ResourceStrings.GetString(-1403019119) + parts[0] + parts[2] + ResourceStrings.GetString(-1402998929));
				}
				if (!string.IsNullOrEmpty(parts[1] + parts[3]))
				{
					text.Append(grantedAccess == informationBlockAccessNames.None
						? parts[1] + parts[3]
						: grantedAccess.ToString() + ResourceStrings.GetString(-1403019119) + parts[1] + parts[3] + ResourceStrings.GetString(-1402998929));
				}
				result = text.ToString();
			}
			catch
			{
				result = data;
			}
			return result;
		}

		/// <summary>
		/// Parses with Granted and Denied headings on the two groups and overwrites value with the
		/// result, even when it is empty.
		/// </summary>
		private static void ParseGrantedDeniedBlocks(ref string value)
		{
			value = ParseInformationBlocks(informationBlockAccessNames.Granted, informationBlockAccessNames.Denied, value);
		}

		/// <summary>
		/// Same parse without headings, so the two groups are simply joined.
		/// </summary>
		private static void ParseUnnamedBlocks(ref string value)
		{
			value = ParseInformationBlocks(informationBlockAccessNames.None, informationBlockAccessNames.None, value);
		}

		/// <summary>
		/// Swaps the two characters of each pair, so 12AB becomes 21BA; empty input gives an empty
		/// string. With an odd length the last index passes the guard and indexing throws, which
		/// the callers catch.
		/// </summary>
		private static string SwapHexPairs(string hex)
		{
			string result = string.Empty;
			for (int i = 0; i < hex.Length; i += 2)
			{
				string next = i + 1 > hex.Length ? string.Empty : hex[i + 1].ToString();
				result = result + next + hex[i].ToString();
			}
			return result;
		}

		/// <summary>
		/// Turns each hex pair into its decimal byte value joined by a resource separator; for
		/// example C0A80001 gives 192, 168, 0 and 1. The final Remove strips the last character
		/// after the last number.
		/// </summary>
		private static string HexBytesToDecimal(string hex)
		{
			if (string.IsNullOrEmpty(hex))
				return hex;
			string result = string.Empty;
			for (int i = 0; i < hex.Length; i += 2)
			{
				string pair = string.Concat(hex[i].ToString(), i + 1 <= hex.Length ? hex[i + 1].ToString() : string.Empty);
				result = result + byte.Parse(pair, System.Globalization.NumberStyles.HexNumber).ToString() + ResourceStrings.GetString(-1403001064);
			}
			if (!string.IsNullOrEmpty(result))
				result = result.Remove(result.Length - 1, 1);
			return result;
		}

		/// <summary>
		/// Rewrites semicolon entries made of exactly four space-separated parts. Part 0 is mapped
		/// from one of two codes, and in parts 1 to 3 a leading marker is replaced by a label for
		/// each position. Replace substitutes every occurrence in that part, not only the leading
		/// one. Entries with any other part count, including ones with doubled spaces, are kept
		/// verbatim, and all entries are rejoined with a separator.
		/// </summary>
		private static void ParseSpaceSeparatedEntries(ref string value)
		{
			try
			{
				if (string.IsNullOrEmpty(value))
					return;
				string trimmed = value.Trim();
				if (string.IsNullOrEmpty(trimmed))
					return;
				string[] entries = trimmed.Split(new char[] { ';' });
				for (int i = 0; i < entries.Length; i++)
				{
					string[] parts = entries[i].Split(new char[] { ' ' });
					if (parts != null && parts.Length == 4)
					{
						if (ResourceStrings.GetString(-1403026748) == parts[0])
							parts[0] = ResourceStrings.GetString(-1403077318);
						else if (ResourceStrings.GetString(-1403012102) == parts[0])
							parts[0] = ResourceStrings.GetString(-1403076914);
						if (parts[1].StartsWith(ResourceStrings.GetString(-1403076928)))
							parts[1] = parts[1].Replace(ResourceStrings.GetString(-1403076928), ResourceStrings.GetString(-1403076904));
						if (parts[2].StartsWith(ResourceStrings.GetString(-1403076928)))
							parts[2] = parts[2].Replace(ResourceStrings.GetString(-1403076928), ResourceStrings.GetString(-1403076886));
						if (parts[3].StartsWith(ResourceStrings.GetString(-1403076928)))
							parts[3] = parts[3].Replace(ResourceStrings.GetString(-1403076928), ResourceStrings.GetString(-1403076869));
						entries[i] = parts[0] + ResourceStrings.GetString(-1403001622) + parts[1] + ResourceStrings.GetString(-1403022632) +
							parts[2] + ResourceStrings.GetString(-1403022632) + parts[3] + ResourceStrings.GetString(-1403014022);
					}
				}
				value = string.Join(ResourceStrings.GetString(-1403026281), entries);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Decodes a weekly schedule of 168 hex digits: seven days of 24 digits, which is 96 bits
		/// per day, one bit per 15-minute slot. Parse clears and then refills the static fields, so
		/// the getters and texts describe only the latest call and must be read before the next
		/// one.
		/// </summary>
		public static class ParseScheduleTime
		{
			#region [************* Define enums **********]
			/// <summary>
			/// Chooses which interval lists RenameProperty prints: set only, unset only, or both.
			/// </summary>
			public enum OutputInfo
			{
				Set,
				Unset,
				All
			}

			public enum Days
			{
				Sunday,
				Monday,
				Tuesday,
				Wednesday,
				Thursday,
				Friday,
				Saturday
			}
			#endregion

			#region [**************** Private varyables ****************]
			/// <summary>
			/// Seven 24-digit day strings from Get2003 or Get2007_2010; index 0 is treated as
			/// Sunday.
			/// </summary>
			private static String[] dayHexBlocks = null;
			/// <summary>
			/// One hex digit per element, filled by SplitHexValue; empty when the day string was
			/// not 24 digits long.
			/// </summary>
			private static string[] sundayHex = null;
			private static string[] mondayHex = null;
			private static string[] tuesdayHex = null;
			private static string[] wednesdayHex = null;
			private static string[] thursdayHex = null;
			private static string[] fridayHex = null;
			private static string[] saturdayHex = null;

			/// <summary>
			/// Each day holds two strings, set ranges then unset ranges; it stays null when
			/// DoByteDivision found neither.
			/// </summary>
			private static string[] sundayHours = null;
			private static string[] mondayHours = null;
			private static string[] tuesdayHours = null;
			private static string[] wednesdayHours = null;
			private static string[] thursdayHours = null;
			private static string[] fridayHours = null;
			private static string[] saturdayHours = null;

			/// <summary>
			/// Texts passed to Parse for an all-0 or all-F value; they are also used for a single
			/// day that is all 0 or all F.
			/// </summary>
			private static string all0 = string.Empty;
			private static string allF = string.Empty;
			private static string setIntervalsText = string.Empty;
			private static string unsetIntervalsText = string.Empty;

			private static string sundayText = string.Empty;
			private static string mondayText = string.Empty;
			private static string tuesdayText = string.Empty;
			private static string wednesdayText = string.Empty;
			private static string thursdayText = string.Empty;
			private static string fridayText = string.Empty;
			private static string saturdayText = string.Empty;

			/// <summary>
			/// Starts as All and is reset to All by ClearVars, but Parse always overwrites it with
			/// its own argument.
			/// </summary>
			private static OutputInfo outputInfo = OutputInfo.All;
			#endregion

			#region [********** Public properts ***********]
			/// <summary>
			/// Joins the day's single digits back into one string; null or empty storage gives an
			/// empty string, which IsOnlyChar treats as neither all F nor all 0.
			/// </summary>
			public static string GetSundayHex
			{
				get
				{
					try
					{
						if (sundayHex == null)
							return string.Empty;
						else
							if (sundayHex.Length == 0)
								return string.Empty;
						return string.Join(string.Empty, sundayHex);
					}
					catch
					{
						return string.Empty;
					}
				}
			}
			public static string GetMondayHex
			{
				get
				{
					try
					{
						if (mondayHex == null)
							return string.Empty;
						else
							if (mondayHex.Length == 0)
								return string.Empty;
						return string.Join(string.Empty, mondayHex);
					}
					catch
					{

						return string.Empty;
					}
				}
			}
			public static string GetTuesdayHex
			{
				get
				{
					try
					{
						if (tuesdayHex == null)
							return string.Empty;
						else
							if (tuesdayHex.Length == 0)
								return string.Empty;
						return string.Join(string.Empty, tuesdayHex);
					}
					catch
					{
						return string.Empty;
					}
				}
			}
			public static string GetWednesdayHex
			{
				get
				{
					try
					{
						if (wednesdayHex == null)
							return string.Empty;
						else
							if (wednesdayHex.Length == 0)
								return string.Empty;
						return string.Join(string.Empty, wednesdayHex);
					}
					catch
					{
						return string.Empty;
					}
				}
			}
			public static string GetThursdayHex
			{
				get
				{
					try
					{
						if (thursdayHex == null)
							return string.Empty;
						else
							if (thursdayHex.Length == 0)
								return string.Empty;
						return string.Join(string.Empty, thursdayHex);
					}
					catch
					{
						return string.Empty;
					}
				}
			}
			public static string GetFridayHex
			{
				get
				{
					try
					{
						if (fridayHex == null)
							return string.Empty;
						else
							if (fridayHex.Length == 0)
								return string.Empty;
						return string.Join(string.Empty, fridayHex);
					}
					catch
					{
						return string.Empty;
					}
				}
			}
			public static string GetSaturdayHex
			{
				get
				{
					try
					{
						if (saturdayHex == null)
							return string.Empty;
						else
							if (saturdayHex.Length == 0)
							return string.Empty;
						return string.Join(string.Empty, saturdayHex);
					}
					catch
					{
						return string.Empty;
					}
				}
			}
			/// <summary>
			/// Returns the stored array itself rather than a copy, so a caller that changes its
			/// elements changes the stored result; null storage gives a new empty array.
			/// </summary>
			public static string[] GetSundayHours
			{
				get
				{
					try
					{
						if (sundayHours == null)
							return new string[] { };
						else
							if (sundayHours.Length == 0)
							return new string[] { };
						return sundayHours;
					}
					catch
					{
						return new string[] { };
					}
				}
			}
			public static string[] GetMondayHours
			{
				get
				{
					try
					{
						if (mondayHours == null)
							return new string[] { };
						else
							if (mondayHours.Length == 0)
							return new string[] { };
						return mondayHours;
					}
					catch
					{
						return new string[] { };
					}
				}
			}
			public static string[] GetTuesdayHours
			{
				get
				{
					try
					{
						if (tuesdayHours == null)
							return new string[] { };
						else
							if (tuesdayHours.Length == 0)
							return new string[] { };
						return tuesdayHours;
					}
					catch
					{
						return new string[] { };
					}
				}
			}
			public static string[] GetWednesdayHours
			{
				get
				{
					try
					{
						if (wednesdayHours == null)
							return new string[] { };
						else
							if (wednesdayHours.Length == 0)
							return new string[] { };
						return wednesdayHours;
					}
					catch
					{
						return new string[] { };
					}
				}
			}
			public static string[] GetThursdayHours
			{
				get
				{
					try
					{
						if (thursdayHours == null)
							return new string[] { };
						else
							if (thursdayHours.Length == 0)
							return new string[] { };
						return thursdayHours;
					}
					catch
					{
						return new string[] { };
					}
				}
			}
			public static string[] GetFridayHours
			{
				get
				{
					try
					{
						if (fridayHours == null)
							return new string[] { };
						else
							if (fridayHours.Length == 0)
							return new string[] { };
						return fridayHours;
					}
					catch
					{
						return new string[] { };
					}
				}
			}
			public static string[] GetSaturdayHours
			{
				get
				{
					try
					{
						if (saturdayHours == null)
							return new string[] { };
						else
							if (saturdayHours.Length == 0)
							return new string[] { };
						return saturdayHours;
					}
					catch
					{
						return new string[] { };
					}
				}
			}

			/// <summary>
			/// Setter and getter both turn null into an empty string; Parse also sets the field
			/// directly without this normalisation.
			/// </summary>
			public static string All_F
			{
				set
				{
					if (String.IsNullOrEmpty(value))
						allF = String.Empty;
					else
						allF = value;
				}
				get
				{
					if (String.IsNullOrEmpty(allF))
						return String.Empty;
					else
						return allF;
				}
			}
			public static string All_0
			{
				set
				{
					if (String.IsNullOrEmpty(value))
						all0 = String.Empty;
					else
						all0 = value;
				}
				get
				{
					if (String.IsNullOrEmpty(all0))
						return String.Empty;
					else
						return all0;
				}
			}
			public static string SetIntervalsText
			{
				set
				{
					if (String.IsNullOrEmpty(value))
						setIntervalsText = String.Empty;
					else
						setIntervalsText = value;
				}
				get
				{
					if (String.IsNullOrEmpty(setIntervalsText))
						return String.Empty;
					else
						return setIntervalsText;
				}
			}
			public static string UnsetIntervalsText
			{
				set
				{
					if (String.IsNullOrEmpty(value))
						unsetIntervalsText = String.Empty;
					else
						unsetIntervalsText = value;
				}
				get
				{
					if (String.IsNullOrEmpty(unsetIntervalsText))
						return String.Empty;
					else
						return unsetIntervalsText;
				}
			}
			/// <summary>
			/// RenameProperty reads this property, so the value Parse stores here decides what each
			/// day prints.
			/// </summary>
			public static OutputInfo OutInfo
			{
				get
				{
					return outputInfo;
				}
				set
				{
					outputInfo = value;
				}
			}
			#endregion

			#region [**************** Private methods **************]

			/// <summary>
			/// Parse calls this first, so an early return leaves every getter empty instead of
			/// showing the previous call's days.
			/// </summary>
			private static void ClearVars()
			{
				dayHexBlocks = null;
				sundayHex = null;
				mondayHex = null;
				tuesdayHex = null;
				wednesdayHex = null;
				thursdayHex = null;
				fridayHex = null;
				saturdayHex = null;

				sundayHours = null;
				mondayHours = null;
				tuesdayHours = null;
				wednesdayHours = null;
				thursdayHours = null;
				fridayHours = null;
				saturdayHours = null;

				all0 = String.Empty;
				allF = String.Empty;
				setIntervalsText = String.Empty;
				unsetIntervalsText = String.Empty;
				sundayText = String.Empty;
				mondayText = String.Empty;
				tuesdayText = String.Empty;
				wednesdayText = String.Empty;
				thursdayText = String.Empty;
				fridayText = String.Empty;
				saturdayText = String.Empty;
				outputInfo = OutputInfo.All;
			}
			#endregion

			#region [**************** Public methods **************]
			/// <summary>
			/// Stores the texts and mode, then handles whole-value shortcuts: all F or all 0,
			/// ignoring case, becomes the matching text. Otherwise the value is cut into days using
			/// the ExchYear saved by ParseProperty. Any length other than 168 gives no day blocks
			/// and returns with value unchanged.
			/// </summary>
			public static void Parse(ref string value, string ifAllCharsAs_F, string ifAllCharsAs_0, string setIntervals, string unsetIntervals, OutputInfo outInfo)
			{
				ClearVars();
				all0 = ifAllCharsAs_0;
				allF = ifAllCharsAs_F;
				setIntervalsText = setIntervals;
				unsetIntervalsText = unsetIntervals;
				outputInfo = outInfo;
				if (IsOnlyChar('F', value))
				{
					value = ifAllCharsAs_F;
					return;
				}

				if (IsOnlyChar('0', value))
				{
					value = ifAllCharsAs_0;
					return;
				}

				//if exchange 2003
				if (Ellavan.ADA.Common.ECRParseProperties.ExchYear.Exch_2003 == Ellavan.ADA.Common.ECRParseProperties.exchangeYear)
				{
					dayHexBlocks = Get2003(value);
				}
				//if exchange 2007 or exchange 2010
				else
				{
					dayHexBlocks = Get2007_2010(value);
				}

				if (dayHexBlocks == null) return;
				if (dayHexBlocks.Length != 7) return;

				// Get2003 and Get2007_2010 only return slices of exactly 24 digits, so each day is
				// normally split into 24 single digits.
				sundayHex = (dayHexBlocks[0] != null && dayHexBlocks[0].Length == 24) ? SplitHexValue(dayHexBlocks[0]) : new string[] { };
				mondayHex = (dayHexBlocks[1] != null && dayHexBlocks[1].Length == 24) ? SplitHexValue(dayHexBlocks[1]) : new string[] { };
				tuesdayHex = (dayHexBlocks[2] != null && dayHexBlocks[2].Length == 24) ? SplitHexValue(dayHexBlocks[2]) : new string[] { };
				wednesdayHex = (dayHexBlocks[3] != null && dayHexBlocks[3].Length == 24) ? SplitHexValue(dayHexBlocks[3]) : new string[] { };
				thursdayHex = (dayHexBlocks[4] != null && dayHexBlocks[4].Length == 24) ? SplitHexValue(dayHexBlocks[4]) : new string[] { };
				fridayHex = (dayHexBlocks[5] != null && dayHexBlocks[5].Length == 24) ? SplitHexValue(dayHexBlocks[5]) : new string[] { };
				saturdayHex = (dayHexBlocks[6] != null && dayHexBlocks[6].Length == 24) ? SplitHexValue(dayHexBlocks[6]) : new string[] { };

				//Sunday********************************************************
				string s = string.Empty;
				string s2 = String.Empty;
				// A day that is all F records only the all-F text as its set part; a day that is
				// all 0 records only the all-0 text as its unset part. Other days are decoded into
				// ranges, and with OutputInfo.Set an all-0 day prints nothing.
				if (IsOnlyChar('F', GetSundayHex))
				{
					sundayHours = new string[] { ifAllCharsAs_F, string.Empty };
				}
				else if (IsOnlyChar('0', GetSundayHex))
				{
					sundayHours = new string[] { string.Empty, ifAllCharsAs_0 };
				}
				else
				{
					DoByteDivision(sundayHex, ref s, ref s2);
					if (!string.IsNullOrEmpty(s) || !String.IsNullOrEmpty(s2))
					{
						sundayHours = new string[] { s, s2 };
					}
				}
				//**************************************************************

				//Monday********************************************************
				s = string.Empty;
				s2 = String.Empty;
				if (IsOnlyChar('F', GetMondayHex))
				{
					mondayHours = new string[] { ifAllCharsAs_F, string.Empty };
				}
				else if (IsOnlyChar('0', GetMondayHex))
				{
					mondayHours = new string[] { string.Empty, ifAllCharsAs_0 };
				}
				else
				{
					DoByteDivision(mondayHex, ref s, ref s2);
					if (!string.IsNullOrEmpty(s) || !String.IsNullOrEmpty(s2))
					{
						mondayHours = new string[] { s, s2 };
					}
				}
				//**************************************************************

				//Tuesday*******************************************************
				s = string.Empty;
				s2 = String.Empty;
				if (IsOnlyChar('F', GetTuesdayHex))
				{
					tuesdayHours = new string[] { ifAllCharsAs_F, string.Empty };
				}
				else if (IsOnlyChar('0', GetTuesdayHex))
				{
					tuesdayHours = new string[] { string.Empty, ifAllCharsAs_0 };
				}
				else
				{
					DoByteDivision(tuesdayHex, ref s, ref s2);
					if (!string.IsNullOrEmpty(s) || !String.IsNullOrEmpty(s2))
					{
						tuesdayHours = new string[] { s, s2 };
					}
				}
				//**************************************************************

				//Wednesday*****************************************************
				s = string.Empty;
				s2 = String.Empty;
				if (IsOnlyChar('F', GetWednesdayHex))
				{
					wednesdayHours = new string[] { ifAllCharsAs_F, string.Empty };
				}
				else if (IsOnlyChar('0', GetWednesdayHex))
				{
					wednesdayHours = new string[] { string.Empty, ifAllCharsAs_0 };
				}
				else
				{
					DoByteDivision(wednesdayHex, ref s, ref s2);
					if (!string.IsNullOrEmpty(s) || !String.IsNullOrEmpty(s2))
					{
						wednesdayHours = new string[] { s, s2 };
					}
				}
				//**************************************************************

				//Thursday******************************************************
				s = string.Empty;
				s2 = String.Empty;
				if (IsOnlyChar('F', GetThursdayHex))
				{
					thursdayHours = new string[] { ifAllCharsAs_F, string.Empty };
				}
				else if (IsOnlyChar('0', GetThursdayHex))
				{
					thursdayHours = new string[] { string.Empty, ifAllCharsAs_0 };
				}
				else
				{
					DoByteDivision(thursdayHex, ref s, ref s2);
					if (!string.IsNullOrEmpty(s) || !String.IsNullOrEmpty(s2))
					{
						thursdayHours = new string[] { s, s2 };
					}
				}
				//**************************************************************

				//Friday********************************************************
				s = string.Empty;
				s2 = String.Empty;
				if (IsOnlyChar('F', GetFridayHex))
				{
					fridayHours = new string[] { ifAllCharsAs_F, string.Empty };
				}
				else if (IsOnlyChar('0', GetFridayHex))
				{
					fridayHours = new string[] { string.Empty, ifAllCharsAs_0 };
				}
				else
				{
					DoByteDivision(fridayHex, ref s, ref s2);
					if (!string.IsNullOrEmpty(s) || !String.IsNullOrEmpty(s2))
					{
						fridayHours = new string[] { s, s2 };
					}
				}
				//**************************************************************

				//Saturday******************************************************
				s = string.Empty;
				s2 = String.Empty;
				if (IsOnlyChar('F', GetSaturdayHex))
				{
					saturdayHours = new string[] { ifAllCharsAs_F, string.Empty };
				}
				else if (IsOnlyChar('0', GetSaturdayHex))
				{
					saturdayHours = new string[] { string.Empty, ifAllCharsAs_0 };
				}
				else
				{
					DoByteDivision(saturdayHex, ref s, ref s2);
					if (!string.IsNullOrEmpty(s) || !String.IsNullOrEmpty(s2))
					{
						saturdayHours = new string[] { s, s2 };
					}
				}
				//**************************************************************


				sundayText = RenameProperty(sundayHours, ECRParseProperties.ParseScheduleTime.SetIntervalsText, ECRParseProperties.ParseScheduleTime.UnsetIntervalsText);
				// Turns each day's pair into text; with Sunday's call just above, all seven days
				// use the same set and unset headings.
				mondayText = RenameProperty(mondayHours, ECRParseProperties.ParseScheduleTime.SetIntervalsText, ECRParseProperties.ParseScheduleTime.UnsetIntervalsText);
				tuesdayText = RenameProperty(tuesdayHours, ECRParseProperties.ParseScheduleTime.SetIntervalsText, ECRParseProperties.ParseScheduleTime.UnsetIntervalsText);
				wednesdayText = RenameProperty(wednesdayHours, ECRParseProperties.ParseScheduleTime.SetIntervalsText, ECRParseProperties.ParseScheduleTime.UnsetIntervalsText);
				thursdayText = RenameProperty(thursdayHours, ECRParseProperties.ParseScheduleTime.SetIntervalsText, ECRParseProperties.ParseScheduleTime.UnsetIntervalsText);
				fridayText = RenameProperty(fridayHours, ECRParseProperties.ParseScheduleTime.SetIntervalsText, ECRParseProperties.ParseScheduleTime.UnsetIntervalsText);
				saturdayText = RenameProperty(saturdayHours, ECRParseProperties.ParseScheduleTime.SetIntervalsText, ECRParseProperties.ParseScheduleTime.UnsetIntervalsText);

				// The first non-empty day starts the text and each later non-empty day is prefixed
				// by an extra line break, so days are separated by a blank line. When every day is
				// empty the value becomes empty.
				value = string.IsNullOrEmpty(sundayText) ? String.Empty : "Sunday: " + sundayText + "\r\n";
				value = string.IsNullOrEmpty(value) ? (string.IsNullOrEmpty(mondayText) ? String.Empty : "Monday: " + mondayText + "\r\n") : value + (string.IsNullOrEmpty(mondayText) ? String.Empty : "\r\nMonday: " + mondayText + "\r\n");
				value = string.IsNullOrEmpty(value) ? (string.IsNullOrEmpty(tuesdayText) ? String.Empty : "Tuesday: " + tuesdayText + "\r\n") : value + (string.IsNullOrEmpty(tuesdayText) ? String.Empty : "\r\nTuesday: " + tuesdayText + "\r\n");
				value = string.IsNullOrEmpty(value) ? (string.IsNullOrEmpty(wednesdayText) ? String.Empty : "Wednesday: " + wednesdayText + "\r\n") : value + (string.IsNullOrEmpty(wednesdayText) ? String.Empty : "\r\nWednesday: " + wednesdayText + "\r\n");
				value = string.IsNullOrEmpty(value) ? (string.IsNullOrEmpty(thursdayText) ? String.Empty : "Thursday: " + thursdayText + "\r\n") : value + (string.IsNullOrEmpty(thursdayText) ? String.Empty : "\r\nThursday: " + thursdayText + "\r\n");
				value = string.IsNullOrEmpty(value) ? (string.IsNullOrEmpty(fridayText) ? String.Empty : "Friday: " + fridayText + "\r\n") : value + (string.IsNullOrEmpty(fridayText) ? String.Empty : "\r\nFriday: " + fridayText + "\r\n");
				value = string.IsNullOrEmpty(value) ? (string.IsNullOrEmpty(saturdayText) ? String.Empty : "Saturday: " + saturdayText + "\r\n") : value + (string.IsNullOrEmpty(saturdayText) ? String.Empty : "\r\nSaturday: " + saturdayText + "\r\n");
			}
			#endregion

			#region [**************** Private methods **************]
			/// <summary>
			/// Expects a two-element pair of set and unset lists and prints each non-empty list
			/// under its heading when OutInfo allows it. For example with OutInfo Set and the pair
			/// (a, b) the result is setText, a line break, a, a line break. A null pair or any
			/// other length gives an empty string.
			/// </summary>
			private static string RenameProperty(string[] s, string setText, string unsetText)
			{
				try
				{
					if (s != null)
					{
						if (s.Length == 2)
						{
							bool hasValue = false, hasUnvalue = false;
							if (!String.IsNullOrEmpty(s[0]))
							{
								if (OutInfo == OutputInfo.Set || OutInfo == OutputInfo.All)
									hasValue = true;
							}
							if (!String.IsNullOrEmpty(s[1]))
							{
								if (OutInfo == OutputInfo.Unset || OutInfo == OutputInfo.All)
									hasUnvalue = true;
							}

							if (hasValue && hasUnvalue)
								return setText + "\r\n" + s[0] + "\r\n" + unsetText + "\r\n" + s[1] + "\r\n";
							if (hasValue)
								return setText + "\r\n" + s[0] + "\r\n";
							if (hasUnvalue)
								return unsetText + "\r\n" + s[1] + "\r\n";

							return String.Empty;
						}
						return String.Empty;
					}
					return String.Empty;
				}
				catch
				{
					return String.Empty;
				}

			}
			/// <summary>
			/// True only for a non-empty string whose every character equals ch ignoring case, so
			/// ffFF counts as all F and an empty string never matches.
			/// </summary>
			private static bool IsOnlyChar(char ch, string str)
			{
				try
				{
					if (String.IsNullOrEmpty(str))
						return false;
					string s = str;
					for (int i = 0; i < s.Length; i++)
					{
						if (String.Compare(ch.ToString(), s[i].ToString(), true) != 0)
							return false;
					}
					return true;
				}
				catch
				{
					return false;
				}
			}

			/// <summary>
			/// Splits a 168-digit value into seven 24-digit days for Exch_2003. For the listed
			/// property names the first day is built from the last 3 digits plus the first 21, and
			/// for all others from the last 4 plus the first 20. The later days follow on in order.
			/// Because each digit covers four 15-minute slots in DoByteDivision, the wrap moves day
			/// boundaries by 3 or 4 hours.
			/// </summary>
			private static string[] Get2003(string input)
			{
				try
				{
					if (String.IsNullOrEmpty(input))
						return new string[] { };
					if (input.Length != 168)
						return new string[] { };

					string[] hexVals = new string[7];

					if (String.Compare(ResourceStrings.GetString(-1403041392), ECRParseProperties.currentPropertyName, true) == 0 ||
						String.Compare(ResourceStrings.GetString(-1403041351), ECRParseProperties.currentPropertyName, true) == 0 ||
						String.Compare(ResourceStrings.GetString(-1403041471), ECRParseProperties.currentPropertyName, true) == 0 ||
						String.Compare(ResourceStrings.GetString(-1403041422), ECRParseProperties.currentPropertyName, true) == 0 ||
						String.Compare(ResourceStrings.GetString(-1403041518), ECRParseProperties.currentPropertyName, true) == 0 ||
						String.Compare(ResourceStrings.GetString(-1403041486), ECRParseProperties.currentPropertyName, true) == 0)
					{
						hexVals[0] = input.Substring(165, 3) + input.Substring(0, 21);
						hexVals[1] = input.Substring(21, 24);
						hexVals[2] = input.Substring(45, 24);
						hexVals[3] = input.Substring(69, 24);
						hexVals[4] = input.Substring(93, 24);
						hexVals[5] = input.Substring(117, 24);
						hexVals[6] = input.Substring(141, 24);
					}
					else
					{
						hexVals[0] = input.Substring(164, 4) + input.Substring(0, 20);
						hexVals[1] = input.Substring(20, 24);
						hexVals[2] = input.Substring(44, 24);
						hexVals[3] = input.Substring(68, 24);
						hexVals[4] = input.Substring(92, 24);
						hexVals[5] = input.Substring(116, 24);
						hexVals[6] = input.Substring(140, 24);
					}
					return hexVals;
				}
				catch
				{
					return new string[] { };
				}
			}
			/// <summary>
			/// Used for every ExchYear other than Exch_2003: the first day starts at digit 8 and
			/// the last day wraps with the first 8 digits, which shifts the day boundaries by 32
			/// slots, that is 8 hours.
			/// </summary>
			private static string[] Get2007_2010(string input)
			{
				try
				{
					if (String.IsNullOrEmpty(input))
						return new string[] { };
					if (input.Length != 168)
						return new string[] { };

					string[] hexValsSunday = new string[]
						{
						input.Substring(8, 24),
						input.Substring(32, 24),
						input.Substring(56, 24),
						input.Substring(80, 24),
						input.Substring(104, 24),
						input.Substring(128, 24),
						input.Substring(152, 16) + input.Substring(0, 8)
						};
					return hexValsSunday;
				}
				catch
				{
					return new string[] { };
				}
			}
			/// <summary>
			/// Returns 24 one-character strings, or an empty array for any other length, so
			/// DoByteDivision gets one digit per element.
			/// </summary>
			private static string[] SplitHexValue(string input)
			{
				try
				{
					if (String.IsNullOrEmpty(input))
						return new string[] { };
					if (input.Length != 24)
						return new string[] { };

					string[] ss = new string[24];
					for (int i = 0; i < input.Length; i++)
					{
						ss[i] = input[i].ToString();
					}
					return ss;
				}
				catch
				{
					return new string[] { };
				}
			}

			/// <summary>
			/// Rebuilds the day's 96-bit string and reports runs of 1s as set ranges and runs of 0s
			/// as unset ranges. Each range is written as the start slot's label, a dollar sign and
			/// the label of the first slot after the run. A run that reaches the end of the day
			/// closes on slot 0's label. Ranges are joined with semicolons. Any exception, such as
			/// a non-hex digit, is traced and both outputs come back empty.
			/// </summary>
			private static void DoByteDivision(string[] hexValsForday, ref string setTimes, ref string unsetTimes)
			{
				try
				{
					setTimes = string.Empty;
					unsetTimes = string.Empty;

					byte[] vals = new byte[24];
					byte[] vals2 = new byte[12];

					for (int i = 0; i < hexValsForday.Length; i++)
						vals[i] = byte.Parse(hexValsForday[i], System.Globalization.NumberStyles.HexNumber);

					// Each pair of digits becomes one byte with the first digit as the high
					// nibble, so F and 0 give 0xF0; the sum is at most 255, so Convert.ToByte
					// cannot overflow.
					vals2[0] = Convert.ToByte(((vals[0] << 4) + vals[1]));
					vals2[1] = Convert.ToByte(((vals[2] << 4) + vals[3]));
					vals2[2] = Convert.ToByte(((vals[4] << 4) + vals[5]));
					vals2[3] = Convert.ToByte(((vals[6] << 4) + vals[7]));
					vals2[4] = Convert.ToByte(((vals[8] << 4) + vals[9]));
					vals2[5] = Convert.ToByte(((vals[10] << 4) + vals[11]));
					vals2[6] = Convert.ToByte(((vals[12] << 4) + vals[13]));
					vals2[7] = Convert.ToByte(((vals[14] << 4) + vals[15]));
					vals2[8] = Convert.ToByte(((vals[16] << 4) + vals[17]));
					vals2[9] = Convert.ToByte(((vals[18] << 4) + vals[19]));
					vals2[10] = Convert.ToByte(((vals[20] << 4) + vals[21]));
					vals2[11] = Convert.ToByte(((vals[22] << 4) + vals[23]));

					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < vals2.Length; i++)
					{
						byte tmp = vals2[i];
						char[] tmpch = new char[8];
						// Takes bits from lowest to highest and fills the array from the right, so
						// the byte is written most significant bit first: 0xA0 becomes 10100000.
						for (int j = 0; j < 8; j++)
						{
							byte tm = (byte)(tmp % 2);
							tmpch[7 - j] = Convert.ToChar(tm.ToString());
							tmp /= 2;
						}
						sb.Append(tmpch);
					}

					// Slot labels: index i covers the 15 minutes that start i times 15 minutes
					// after midnight, matching the position of each bit.
					string[] s = new string[]{
                        "00:00 - 00:14",
                        "00:15 - 00:29",
                        "00:30 - 00:44",
                        "00:45 - 00:59",
						
                        "01:00 - 01:14",
                        "01:15 - 01:29",
                        "01:30 - 01:44",
                        "01:45 - 01:59",
						
                        "02:00 - 02:14",
                        "02:15 - 02:29",
                        "02:30 - 02:44",
                        "02:45 - 02:59",
						
                        "03:00 - 03:14",
                        "03:15 - 03:29",
                        "03:30 - 03:44",
                        "03:45 - 03:59",
						
                        "04:00 - 04:14",
                        "04:15 - 04:29",
                        "04:30 - 04:44",
                        "04:45 - 04:59",
						
                        "05:00 - 05:14",
                        "05:15 - 05:29",
                        "05:30 - 05:44",
                        "05:45 - 05:59",
						
                        "06:00 - 06:14",
                        "06:15 - 06:29",
                        "06:30 - 06:44",
                        "06:45 - 06:59",
						
                        "07:00 - 07:14",
                        "07:15 - 07:29",
                        "07:30 - 07:44",
                        "07:45 - 07:59",
						
                        "08:00 - 08:14",
                        "08:15 - 08:29",
                        "08:30 - 08:44",
                        "08:45 - 08:59",
						
                        "09:00 - 09:14",
                        "09:15 - 09:29",
                        "09:30 - 09:44",
                        "09:45 - 09:59",
						
                        "10:00 - 10:14",
                        "10:15 - 10:29",
                        "10:30 - 10:44",
                        "10:45 - 10:59",
						
                        "11:00 - 11:14",
                        "11:15 - 11:29",
                        "11:30 - 11:44",
                        "11:45 - 11:59",
						
                        "12:00 - 12:14",
                        "12:15 - 12:29",
                        "12:30 - 12:44",
                        "12:45 - 12:59",
						
                        "13:00 - 13:14",
                        "13:15 - 13:29",
                        "13:30 - 13:44",
                        "13:45 - 13:59",
						
                        "14:00 - 14:14",
                        "14:15 - 14:29",
                        "14:30 - 14:44",
                        "14:45 - 14:59",
						
                        "15:00 - 15:14",
                        "15:15 - 15:29",
                        "15:30 - 15:44",
                        "15:45 - 15:59",
						
                        "16:00 - 16:14",
                        "16:15 - 16:29",
                        "16:30 - 16:44",
                        "16:45 - 16:59",
						
                        "17:00 - 17:14",
                        "17:15 - 17:29",
                        "17:30 - 17:44",
                        "17:45 - 17:59",
												
                        "18:00 - 18:14",
                        "18:15 - 18:29",
                        "18:30 - 18:44",
                        "18:45 - 18:59",
						
                        "19:00 - 19:14",
                        "19:15 - 19:29",
                        "19:30 - 19:44",
                        "19:45 - 19:59",
						
                        "20:00 - 20:14",
                        "20:15 - 20:29",
                        "20:30 - 20:44",
                        "20:45 - 20:59",
						
                        "21:00 - 21:14",
                        "21:15 - 21:29",
                        "21:30 - 21:44",
                        "21:45 - 21:59",
						
                        "22:00 - 22:14",
                        "22:15 - 22:29",
                        "22:30 - 22:44",
                        "22:45 - 22:59",
						
                        "23:00 - 23:14",
                        "23:15 - 23:29",
                        "23:30 - 23:44",
                        "23:45 - 23:59",};

					List<string> inResult = new List<string>();
					List<string> outResult = new List<string>();

					// startIndex and countIndex count the lengths of the current set and unset
					// runs, and k is the start index of whichever run is open; closing a run
					// resets its counter and k.
					int startIndex = 0; int countIndex = 0;
					bool fndV = false; bool fndUnV = false;
					int k = 0;
					string currentVal = string.Empty;
					string currentUnVal = string.Empty;

					for (int i = 0; i < sb.Length; i++)
					{
						if (sb[i] == '1')
						{
							// A 1 closes any open unset run. For example bits 1111 then 0 at slot
							// 4 first open a set run at 0, and the 0 later closes it as 00:00 -
							// 00:14, a dollar sign, then 01:00 - 01:14.
							if (fndUnV)
							{
								fndUnV = false;
								if (countIndex > 1)
									currentUnVal = s[k] + "$" + s[i];
								else if (countIndex == 1)
									currentUnVal = s[k] + "$" + s[((k + 1) > i ? 0 : k + 1)];
								if (!string.IsNullOrEmpty(currentUnVal))
									outResult.Add(currentUnVal);
								currentUnVal = string.Empty;
								k = 0; countIndex = 0;
							}

							if (!fndV)
							{
								fndV = true;
								k = i;
								startIndex++;
								currentVal = s[i];
							}
							else
								startIndex++;

							// A set run still open at slot 95 ends on slot 0's label; a run of one
							// slot there also wraps, because k + 1 is past i.
							if (i == (sb.Length - 1))
							{
								if (startIndex > 1)
									currentVal = s[k] + "$" + s[0];
								else if (startIndex == 1)
									currentVal = s[k] + "$" + s[k + 1 > i ? 0 : k + 1];
								if (!string.IsNullOrEmpty(currentVal))
									inResult.Add(currentVal);
							}
						}
						else if (sb[i] == '0')
						{
							if (fndV)
							{
								fndV = false;
								if (startIndex > 1)
									currentVal = s[k] + "$" + s[i];
								else if (startIndex == 1)
									currentVal = s[k] + "$" + s[((k + 1) > i ? 0 : k + 1)];
								if (!string.IsNullOrEmpty(currentVal))
									inResult.Add(currentVal);
								currentVal = string.Empty;
								startIndex = 0; k = 0;
							}

							if (!fndUnV)
							{
								fndUnV = true;
								k = i;
								countIndex++;
								currentUnVal = s[i];
							}
							else
								countIndex++;

							if (i == (sb.Length - 1))
							{
								if (countIndex > 1)
									currentUnVal = s[k] + "$" + s[0];
								else if (countIndex == 1)
									currentUnVal = s[k] + "$" + s[((k + 1) > i ? 0 : k + 1)];
								if (!string.IsNullOrEmpty(currentUnVal))
									outResult.Add(currentUnVal);
							}
						}
					}

					// Each list is joined only when it has entries, so a day with no runs of a
					// kind keeps an empty string for it.
					if (inResult != null)
					{
						if (inResult.Count > 0)
							setTimes = string.Join(";", inResult.ToArray());
					}

					if (outResult != null)
					{
						if (outResult.Count > 0)
							unsetTimes = string.Join(";", outResult.ToArray());
					}
				}
				catch (Exception e)
				{
					// The error goes to the trace listeners and the day is then treated as having
					// no ranges.
					System.Diagnostics.Trace.TraceError("DoByteDivision: " + e.ToString());
					setTimes = string.Empty;
					unsetTimes = string.Empty;
					return;
				}
			}
			#endregion
		}

		/// <summary>
		/// Parsed view of one region of the swapped hex string used by ParseInformationBlocks; its
		/// entries give the positions that method reads from.
		/// </summary>
		private sealed class InformationBlock
		{
			/// <summary>
			/// Command group owners
			/// </summary>
			public informationBlockAccessNames AccessName()
			{
				return accessName;
			}

			/// <summary>
			/// Command group list type
			/// </summary>
			public BlockKind Kind()
			{
				return kind;
			}

			/// <summary>
			/// Offset of structure inside commandGroupBlockValue in hex symbols
			/// </summary>
			public int Offset()
			{
				return offset;
			}

			/// <summary>
			/// size of structure in hex symbols
			/// </summary>
			public int Length()
			{
				return length;
			}

			/// <summary>
			/// number of commands in list
			/// </summary>
			public int EntryCount()
			{
				return entryCount;
			}

			/// <summary>
			/// Read from hex digits 8 and 9 of the region slice in the constructor.
			/// </summary>
			public int TrailerCount()
			{
				return trailerCount;
			}

			/// <summary>
			/// structure data
			/// </summary>
			public string Data()
			{
				return data;
			}

			/// <summary>
			/// List of commandGroupBlocks
			/// </summary>
			public List<BlockEntry> Entries()
			{
				return entries;
			}

			#region [***** definitions *****]
			/// <summary>
			/// List of command group types
			/// </summary>
			public enum BlockKind
			{
				None = -1,
				Granted = 0,
				Denied = 1
			}
			#endregion

			/// <summary>
			/// Fields hold placeholder values until the constructor fills them from the hex stream.
			/// </summary>
			private informationBlockAccessNames accessName = informationBlockAccessNames.None;
			private BlockKind kind = BlockKind.None;
			private int offset = -1;
			private int length = -1;
			private int entryCount = -1;
			private int trailerCount = -1;
			private string data = string.Empty;
			private List<BlockEntry> entries = new List<BlockEntry>();

			/// <summary>
			/// Slices size digits at offset from the stream, reads the entry count from the slice's
			/// first pair and another count from digits 8 and 9, then cuts that many entries of
			/// blockCommandNumber digits starting at position 16. For example, with 40-digit
			/// entries the entry at index 2 covers slice positions 96 to 135. A slice or entry past
			/// the end throws ArgumentOutOfRangeException.
			/// </summary>
			public InformationBlock(BlockKind type, informationBlockAccessNames owner, int offset, int size, int blockCommandNumber, string hexStream)
			{
				this.offset = offset;
				length = size;
				kind = type;
				accessName = owner;
				if (string.IsNullOrEmpty(hexStream))
					throw new ArgumentException("hexString");
				// A negative size, which comes from region starts in the wrong order, also throws
				// here; ParseInformationBlocks catches it.
				data = hexStream.Substring(offset, size);
				entryCount = int.Parse(data.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
				trailerCount = int.Parse(data.Substring(8, 2), System.Globalization.NumberStyles.HexNumber);

				for (int i = 0; i < entryCount; i++)
				{
					entries.Add(new BlockEntry(data.Substring(16 + blockCommandNumber * i, blockCommandNumber)));
				}
			}

			#region [** Define private class **]
			/// <summary>
			/// AccessEntry class contains structure of list
			/// </summary>
			internal sealed class BlockEntry
			{
				/// <summary>
				/// Reads three numbers from the entry text: the first pair, the count in digits 8
				/// and 9, and the pair that starts 8 digits before the end. That last pair is
				/// doubled into a hex-digit offset; for a 24-digit entry it sits at positions 16
				/// and 17, and 2A there gives 84.
				/// </summary>
				public BlockEntry(string strBlock)
				{
					text = strBlock;
					if (String.IsNullOrEmpty(strBlock))
						throw new ArgumentException("strBlock");
					text = strBlock;
					leadingValue = int.Parse(text.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
					valueCount = int.Parse(text.Substring(8, 2), System.Globalization.NumberStyles.HexNumber);
					// The offset is read from the entry but later applied to the whole data string
					// in ParseInformationBlocks.
					startOffset = int.Parse(text.Substring(this.Text().Length - 8, 2), System.Globalization.NumberStyles.HexNumber) * 2;
				}

				/// <summary>
				/// part of hexSream $roup($offset + 16*$i,16)$
				/// </summary>
				public string Text()
				{
					return this.text;
				}
				/// <summary>
				/// first byte $substr($descriptor, 0, 2)$
				/// </summary>
				public int LeadingValue()
				{
					return this.leadingValue;
				}
				/// <summary>
				/// ninth and tenth bytes $substr($descriptor, 9, 2)$
				/// </summary>
				public int ValueCount()
				{
					return this.valueCount;
				}
				/// <summary>
				/// calculate begin of addresses block
				/// $bytesSequenceOffset = 16 + ($numberRecords * 16) - (substr($descriptor, (len($descriptor) - 9), 2) * 2);$
				/// </summary>
				public int StartOffset()
				{
					return this.startOffset;
				}

				private string text = string.Empty;
				private int leadingValue = -1;
				private int valueCount = -1;
				private int startOffset = -1;
			}
			#endregion
		}
	}
}
