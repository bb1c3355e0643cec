/*
 * Turns multi-line key: value text into a PowershellThrottlingLimits snapshot. Each line is split
 * at ': ', and the left part is matched case-insensitively against fixed key names. The right part
 * is parsed as a number, date, boolean, time span or value/limit pair and stored on the new
 * object. Lines without ': ', unknown keys and values that fail to parse are skipped, and a
 * repeated key keeps its last parsed value. The result is true only if a Budget Type line
 * appeared, but limits is assigned either way.
 */
using System;
using System.Globalization;
using System.IO;


namespace Ellavan.Common.Powershell.Throttling
{
	internal class PowershellThrottlingLimitsParser
	{
		/// <summary>
		/// Splitting on ': ' rather than ':' keeps times such as 10:15:00 whole. Only the first two
		/// pieces are read, so any text after a second ': ' is dropped.
		/// </summary>
		private static readonly string[] delimiters = new string[1] { ": " };

		internal static bool Parse(string data, out PowershellThrottlingLimits limits)
		{
			string text = null;
			limits = new PowershellThrottlingLimits();
			bool result = false;
			using (StringReader stringReader = new StringReader(data))
			{
				do
				{
					text = stringReader.ReadLine();
					// A null line marks the end of input, and continue jumps to the loop test,
					// which then exits.
					if (text == null)
					{
						continue;
					}
					string[] array2 = text.Split(delimiters, StringSplitOptions.None);
					if (array2.Length <= 1)
					{
						continue;
					}
					// This test stands apart from the else-if chain below, so a Budget Type line
					// still runs through the later comparisons, none of which match it.
					if (array2[0].Equals("Budget Type", StringComparison.OrdinalIgnoreCase))
					{
						limits.BudgetType = array2[1];
						result = true;
					}
					if (array2[0].Equals("Active Runspaces", StringComparison.OrdinalIgnoreCase))
					{
						ParseThrottlingBudget(array2[1], limits.ActiveRunspaces);
					}
					else if (array2[0].Equals("Balance", StringComparison.OrdinalIgnoreCase))
					{
						limits.Balance = ParseBalance(array2[1]);
					}
					else if (array2[0].Equals("PowerShell Cmdlets left", StringComparison.OrdinalIgnoreCase))
					{
						ParseThrottlingBudget(array2[1], limits.PowerShellCmdletsLeft);
					}
					else if (array2[0].Equals("Exchange Cmdlets left", StringComparison.OrdinalIgnoreCase))
					{
						ParseThrottlingBudget(array2[1], limits.ExchangeCmdletsLeft);
					}
					else if (array2[0].Equals("Cmdlet Time Period", StringComparison.OrdinalIgnoreCase))
					{
						if (int.TryParse(array2[1], out var result2))
						{
							limits.CmdletTimePeriod = result2;
						}
					}
					else if (array2[0].Equals("Destructive Cmdlets left", StringComparison.OrdinalIgnoreCase))
					{
						ParseThrottlingBudget(array2[1], limits.DestructiveCmdletsLeft);
					}
					else if (array2[0].Equals("Destructive Cmdlets Time Period", StringComparison.OrdinalIgnoreCase))
					{
						if (int.TryParse(array2[1], out var result3))
						{
							limits.DestructiveCmdletTimePeriod = result3;
						}
					}
					else if (array2[0].Equals("Queue Depth", StringComparison.OrdinalIgnoreCase))
					{
						if (int.TryParse(array2[1], out var result4))
						{
							limits.QueueDepth = result4;
						}
					}
					else if (array2[0].Equals("Max Runspaces Time Period", StringComparison.OrdinalIgnoreCase))
					{
						if (int.TryParse(array2[1], out var result5))
						{
							limits.MaxRunspacesTimePeriod = result5;
						}
					}
					else if (array2[0].Equals("Runspaces remaining", StringComparison.OrdinalIgnoreCase))
					{
						ParseThrottlingBudget(array2[1], limits.RunSpacesRemaining);
					}
					else if (array2[0].Equals("Last Time Frame Update", StringComparison.OrdinalIgnoreCase))
					{
						// DateTime.TryParse uses the current culture, so the accepted date format
						// follows the machine's settings.
						if (DateTime.TryParse(array2[1], out var result6))
						{
							limits.LastTimeFrameUpdate = result6;
						}
					}
					else if (array2[0].Equals("[Destructive Cmdlets]Last Time Frame Update", StringComparison.OrdinalIgnoreCase))
					{
						if (DateTime.TryParse(array2[1], out var result7))
						{
							limits.LastTimeFrameUpdateDestructiveCmdlets = result7;
						}
					}
					else if (array2[0].Equals("[Max Runspaces]Last Time Frame Update", StringComparison.OrdinalIgnoreCase))
					{
						if (DateTime.TryParse(array2[1], out var result8))
						{
							limits.LastTimeFrameUpdateMaxRunspaces = result8;
						}
					}
					else if (array2[0].Equals("Locked", StringComparison.OrdinalIgnoreCase))
					{
						if (bool.TryParse(array2[1], out var result9))
						{
							limits.Locked = result9;
						}
					}
					else if (array2[0].Equals("Lock Remaining", StringComparison.OrdinalIgnoreCase) && TimeSpan.TryParseExact(array2[1], "dd\\.hh\\:mm\\:ss", CultureInfo.InvariantCulture, out var result10))
					{
						// Reached only when the value matches dd.hh:mm:ss exactly, as in
						// 00.01:30:00; any other shape leaves LockRemaining unchanged.
						limits.LockRemaining = result10;
					}
				}
				while (text != null);
			}
			return result;
		}

		private static long ParseBalance(string data)
		{
			string[] array = data.Split('/');
			// Only the middle of exactly three slash-separated parts is kept, so 10/20/30 gives
			// 20; anything else gives -1.
			if (array.Length == 3 && long.TryParse(array[1], out var result))
			{
				return result;
			}
			return -1L;
		}

		private static void ParseThrottlingBudget(string data, ThrottlingBudget target)
		{
			string[] array = data.Split('/');
			// A value such as 3/18 sets Value to 3 and Limit to 18. Each half is parsed on its
			// own, so a bad half leaves only its field unchanged, and any other number of parts
			// changes neither field.
			if (array.Length == 2)
			{
				if (int.TryParse(array[0], out var result))
				{
					target.Value = result;
				}
				if (int.TryParse(array[1], out var result2))
				{
					target.Limit = result2;
				}
			}
		}
	}
}
