namespace Ellavan.Auditing.Services
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Text;

	/// <summary> Helps to construct trace file suffix and path using service user inputs. </summary>
	public static class TraceFilePropertiesHelper
	{
		[DllImport("Kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern uint GetFullPathNameW(string path, uint bufferLength, StringBuilder buffer, ref IntPtr filePart);

		/// <summary>
		/// Both lists are checked for each character, so a character invalid in either a file name
		/// or a path is replaced.
		/// </summary>
		private static List<char> invalidFileCharacters = Path.GetInvalidFileNameChars().ToList();
		private static List<char> invalidPathCharacters = Path.GetInvalidPathChars().ToList();

		/// <summary>
		/// Returns folder path to which agent log files will be written.
		/// </summary>
		/// <param name="tracePath">Base folder path for trace files.</param>
		/// <param name="plan">Plan GUID.</param>
		/// <param name="planName">Plan name.</param>
		/// <param name="item">Item GUID.</param>
		/// <param name="itemName">Item name.</param>
		/// <returns>Folder path.</returns>
		public static string GetTracePath(string tracePath, Guid plan, string planName, Guid item, string itemName)
		{
			// remove invalid characters from path
			tracePath = GetNormalizedPath(tracePath);

			// Without a plan the normalized base path is used as is, and the item is ignored.
			if (plan == Guid.Empty)
				return tracePath;

			// An empty plan name falls back to the GUID in "D" form, e.g.
			// 00000000-0000-0000-0000-000000000001.
			var name = String.IsNullOrEmpty(planName) ? plan.ToString("D") : planName;
			name = GetSafeFileName(name, '_');
			var path = Path.Combine(tracePath, name);

			// The item folder is nested under the plan folder, giving base\plan\item.
			if (item != Guid.Empty)
			{
				name = String.IsNullOrEmpty(itemName) ? item.ToString("D") : itemName;
				name = GetSafeFileName(name, '_');
				path = Path.Combine(path, name);
			}

			return path;
		}

		/// <summary>
		/// Returns folder path to which agent log files will be written.
		/// </summary>
		/// <param name="tracePath">Base folder path for trace files.</param>
		/// <param name="plan">Plan GUID.</param>
		/// <param name="item">Item GUID.</param>
		/// <returns>Folder path.</returns>
		public static string GetTracePath(string tracePath, Guid plan, Guid item)
		{
			return GetTracePath(tracePath, plan, null, item, null);
		}

		/// <summary>
		/// Returns agent log file names suffix.
		/// </summary>
		/// <param name="suffix">Base suffix value.</param>
		/// <param name="plan">Plan GUID.</param>
		/// <param name="item">Item GUID.</param>
		/// <returns>Log file names suffix.</returns>
		public static string GetTraceFileSuffix(string suffix, Guid plan, Guid item)
		{
			// remove invalid characters from path
			suffix = GetSafeFileName(suffix, '_');

			// Without a plan the suffix is returned cleaned but with no GUID appended.
			if (plan == Guid.Empty)
				return suffix;

			// The item GUID wins over the plan GUID; for suffix "agent" the result is "agent_"
			// plus the GUID, and a null suffix gives just the GUID.
			string result = item != Guid.Empty
				? (suffix != null ? suffix + "_" : String.Empty) + item.ToString("D")
				: (suffix != null ? suffix + "_" : String.Empty) + plan.ToString("D");

			return result;
		}

		private static string GetSafeFileName(string name, char replaceChar)
		{
			// Null and empty names are returned unchanged, not replaced.
			if (String.IsNullOrEmpty(name))
				return name;

			var result = String.Empty;
			foreach (var c in name)
			{
				if (invalidFileCharacters.Contains(c) || invalidPathCharacters.Contains(c))
					result += replaceChar;
				else
					result += c;
			}

			return result;
		}

		/// <summary>
		/// Turns a relative path into a full one; a null or empty input is returned as is.
		/// </summary>
		private static string GetNormalizedPath(string folderPath)
		{
			// *** Absolutize the path ***
			var sb = new StringBuilder(32768);
			if (string.IsNullOrEmpty(folderPath))
				return folderPath;
			var path = folderPath;
			var pathRef = path;
			var retValue = IntPtr.Zero;

			// Fill a preallocated buffer with the rooted path
			if (GetFullPathNameW(pathRef, (uint)sb.Capacity, sb, ref retValue) == 0)
				// We failed, so return the original
				return folderPath;

			// We succeeded, so set path to the rooted path and return
			return sb.ToString();
		}
	}
}
