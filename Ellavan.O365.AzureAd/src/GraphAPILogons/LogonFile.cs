/*
 * Represents a logon file whose name carries its creation time as UTC ticks and its minimum and
 * maximum sign-in times in milliseconds, each as 16 uppercase hex digits joined by underscores,
 * plus the "logons" extension. Create builds a new name from the current time, while Parse and
 * TryParse recover the three values from an existing name and keep that name as given. Parsing
 * runs from the public methods into a private TryParse that returns null on failure, which in turn
 * uses a TryParse with out values to split and convert the name.
 */
using System;
using Ellavan.O365.AzureAd.GraphApiLogons.Converters;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
	/// <summary>
	/// File name format: (CreationTime)_(MinSignInDateTime)_(MaxSignInDateTime), each value in hexadecimal.
	/// </summary>
	public class LogonFile
	{
		#region Construction

		/// <summary>
		/// Parses a given file.
		/// </summary>
		/// <exception cref="FormatException">Thrown when an invalid path is provided.</exception>
		public static LogonFile Parse(string fileName)
		{
			// Hex conversion errors are caught further down, so the only failure that reaches this
			// method is a null result, which is turned into a FormatException.
			var result = TryParse(fileName);

			if (result == null)
			{
				throw new FormatException(string.Format(Properties.Resources.FileParseError, fileName));
			}

			return result;
		}

		public static bool TryParse(string fileName, out LogonFile eventFile)
		{
			// Assigns the parsed file to the out parameter first, then tests it, so eventFile is
			// null exactly when false is returned.
			return (eventFile = TryParse(fileName)) != null;
		}

		public static LogonFile Create(long minTime, long maxTime)
		{
			// DateTime.Now is local time; the constructor converts it to UTC, so the ticks written
			// into the name are always UTC ticks.
			return new LogonFile(minTime, maxTime, DateTime.Now);
		}

		private LogonFile(long minTime, long maxTime, DateTime creationDateTime, string fileName = null)
		{
			MinSignInDateTimeMsec = minTime;
			MaxSignInDateTimeMsec = maxTime;
			// A parsed creation time already has DateTimeKind.Utc, so this conversion leaves it
			// unchanged.
			CreationTime = creationDateTime.ToUniversalTime();
			// A parsed file keeps the name it was given verbatim, including any directory part.
			// Otherwise a name is built: for example, min 255 and max 4096 give the segments
			// 00000000000000FF and 0000000000001000.
			FileName = fileName ?? $"{CreationTime.Ticks:X16}_{MinSignInDateTimeMsec:X16}_{MaxSignInDateTimeMsec:X16}.{LogonFileExtension}";
		}

		/// <summary>
		/// Extracts logon information from a file name, if possible.
		/// </summary>
		/// <param name="fileName">The name of the file to extract logon information from.</param>
		private static LogonFile TryParse(string fileName)
		{
			DateTime creationDateTime;
			long minSignInDateTimeMsec, maxSignInDateTimeMsec;
			if (TryParse(fileName, out minSignInDateTimeMsec, out maxSignInDateTimeMsec, out creationDateTime))
			{
				long time = minSignInDateTimeMsec;
				long optional = maxSignInDateTimeMsec;

				return new LogonFile(time, optional, creationDateTime, fileName);
			}

			return null;
		}

		private static bool TryParse(string fileName, out long time, out long optional, out DateTime creationDateTime)
		{
			// These defaults are only placeholders; the caller ignores the out values whenever
			// false is returned.
			time = long.MaxValue;
			optional = long.MinValue;
			creationDateTime = DateTime.MinValue;

			// GetFileNameWithoutExtension drops the directory and the last extension, so full
			// paths parse too. The extension itself is not checked, and any segments after the
			// third are ignored.
			var pathSegments = System.IO.Path.GetFileNameWithoutExtension(fileName).Split('_');
			if (pathSegments.Length < 3)
			{
				return false;
			}

			// A segment that is not valid hex, or creation ticks out of range, makes the name
			// unreadable, so false is returned.
			try
			{
				creationDateTime = new DateTime(Convert.ToInt64(pathSegments[0], 16), DateTimeKind.Utc);
				time = Convert.ToInt64(pathSegments[1], 16);
				optional = Convert.ToInt64(pathSegments[2], 16);
			}
			catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
			{
				return false;
			}

			return true;
		}
		#endregion

		/// <summary>
		/// The extension is stored without a dot, because the name builder adds the dot.
		/// </summary>
		public const string LogonFileExtension = "logons";
		private string _fileName;

		public string FileName
		{
			get { return _fileName; }
			private set { _fileName = value; }
		}

		public DateTime MinSignInDateTime
		{
			get { return LogonDateTimeConvertor.MillisecondsToDateTime(MinSignInDateTimeMsec); }
		}

		public long MinSignInDateTimeMsec
		{
			get { return _minEventDateTime; }
			private set { _minEventDateTime = value; }
		}

		public DateTime MaxSignInDateTime
		{
			get { return LogonDateTimeConvertor.MillisecondsToDateTime(MaxSignInDateTimeMsec); }
		}

		public long MaxSignInDateTimeMsec
		{
			get { return _maxEventDateTime; }
			private set { _maxEventDateTime = value; }
		}

		public DateTime CreationTime
		{
			get { return _creationTime; }
			private set { _creationTime = value; }
		}

		private DateTime _creationTime;
		private long _minEventDateTime;
		private long _maxEventDateTime;
	}
}
