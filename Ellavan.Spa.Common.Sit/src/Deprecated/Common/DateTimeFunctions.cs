/*
 * Static helpers that convert DateTime values to and from 32-bit Unix seconds, file-name-friendly
 * underscore strings and ISO 8601 round-trip strings. One more helper tests whether two time
 * intervals overlap.
 */
using System;
using System.Globalization;

namespace Ellavan.Spa.Common.Sit.Deprecated.Common
{
	public static class DateTimeFunctions
	{
		public static readonly DateTime Win32FileTimeMinValue = new DateTime(1601, 1, 1); // Using instead of DateTime.FromFileTimeUtc(0)
        public const string UnderscoreDateTimeFormat = "yyyy_MM_dd_HH_mm_ss"; // file/container/folder name friendly 
	    public const string FullUnderscoreDateTimeFormat = "yyyy_MM_dd_HH_mm_ss_fffff"; // file/container/folder name friendly
		
		public static UInt32 TimeToDWORD(DateTime dt)
		{
		    // 116444736000000000 is the number of 100 ns FILETIME ticks between the FILETIME
		    // origin and the Unix epoch. Dividing by 10,000,000 turns ticks into whole seconds and
		    // drops any fraction. Only instants from the epoch up to UInt32.MaxValue seconds after
		    // it fit.
		    return (UInt32)((dt.ToFileTimeUtc() - 116444736000000000) / 10000000);
		}
		
		public static DateTime DWORDToTime(UInt32 time)
		{
		    // The multiply is done in Int64 because time * 10000000 would overflow 32 bits for any
		    // value above about 429.
		    return DateTime.FromFileTimeUtc(time * (Int64)10000000 + 116444736000000000);
		}

		public static string DateTimeToUtcUnderscoreString(DateTime dateTime)
		{
			return dateTime.ToUniversalTime().ToString(UnderscoreDateTimeFormat);
		}

		public static string DateTimeToUnderscoreString(DateTime dateTime)
		{
			return dateTime.ToString(UnderscoreDateTimeFormat);
		}

		public static DateTime UtcUnderscoreStringToDateTime(string dateTime)
		{
		    // The string carries no zone, so the result is marked Utc to match
		    // DateTimeToUtcUnderscoreString. ParseExact throws FormatException when the text does
		    // not match the format exactly.
		    return DateTime.SpecifyKind(DateTime.ParseExact(dateTime, UnderscoreDateTimeFormat, null), DateTimeKind.Utc);
		}
        
		public static string DateTimeToUtcFullUnderscoreString(DateTime dateTime)
		{
			return dateTime.ToUniversalTime().ToString(FullUnderscoreDateTimeFormat);
		}


		public static string DateTimeToIso8601String(DateTime dateTime) => dateTime.ToUniversalTime().ToString("o");

		public static bool TryParceIso8601String(string value, out DateTime result) {
			string[] formats = { "o" };
			// On success the parsed value is converted to UTC. On failure result is
			// DateTime.MinValue and the method returns false.
			if (DateTime.TryParseExact(value, formats, null, DateTimeStyles.None, out DateTime time)) {
				result = time.ToUniversalTime();
				return true;
			}
			result = DateTime.MinValue;
			return false;
		}
    
		public static bool IsInRange(DateTime start1, DateTime end1, DateTime start2, DateTime end2)
		{
		    // Returns true if start2 or end2 lies inside the first interval, or if the second
		    // interval covers the first. For example, [1,5] and [3,8] give true because 3 lies in
		    // [1,5].
		    return start2 >= start1 && start2 <= end1 || end2 >= start1 && end2 <= end1 || start2 <= start1 && end2 >= end1;
		}
	}
}
