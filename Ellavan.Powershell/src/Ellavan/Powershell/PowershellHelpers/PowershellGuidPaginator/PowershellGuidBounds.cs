using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellavan.Powershell.PowershellHelpers.PowershellGuidPaginator
{
	/// <summary>
	/// Represents estant of object lookup for data collecting from [AuditArchive*.Guid] property of Event and CLF Records
	/// </summary>
	public class PowershellGuidBounds
	{
		/// <summary>
		/// Inclusive range of the first 32 bits of a GUID; the whole space is 0..uint.MaxValue.
		/// </summary>
		uint lower;
		uint upper=uint.MaxValue;


		/// <summary>
		/// Initialize class instence with the whole GUID space
		/// </summary>
		public PowershellGuidBounds()
		{
		}

		/// <summary>
		/// Initialize class instence with two boundaries
		/// </summary>
		/// <param name="lower">left boundary</param>
		/// <param name="upper">right boundary</param>
		public PowershellGuidBounds(uint lower, uint upper)
		{
			this.lower = lower;
			this.upper = upper;
		}

		/// <summary>
		/// Splits estant by count boundaries
		/// </summary>
		/// <param name="count">new use extent count</param>
		/// <returns></returns>
		/// <remarks>RemainderLastBoundare</remarks>
		public List<PowershellGuidBounds> Split(uint count)
		{
			if (count < 2)
			{
				// At least two parts are required; a split into one would leave the paginator
				// looping forever on the same range.
				throw new ArgumentException(Strings.ClassSplitBoundsGreaterOne, Strings.ClassSplitBoundsGreazterOneParam);
			}
			List<PowershellGuidBounds> rslt = new List<PowershellGuidBounds>();
			// у нас есть два машинных слова, которые нам известны
			// причем lower - нижняя граница. uper - верхняя
			UInt64 size = (UInt64) this.upper - (UInt64)this.lower +1;
			// т.о. получили длину сектора - ее надо разделить
			// на блоки
			// значит для блоков
			size = size / (ulong)count;

			uint prevRight = lower;
			// Adjacent chunks share their boundary value, so the right end of one equals the left
			// end of the next.
			for (int i = 1; i < count; i++)
			{
				rslt.Add(new PowershellGuidBounds(prevRight, (uint)(prevRight + size)));
				prevRight = (uint)(prevRight + size);
			}
			// The last chunk always ends exactly at upper, whatever the rounding.
			rslt.Add(new PowershellGuidBounds(prevRight, upper));
			return rslt;
		}
		/// <summary>
		/// For handling right as a border
		/// </summary>
		/// <returns></returns>
		public bool IsLeftLowerBound()
		{
			return lower == uint.MinValue;
		}
		/// <summary>
		/// Gets left border as GUID
		/// </summary>
		/// <returns></returns>
		public string GetLeftBound()
		{
			return GetPowershellLimitedInt64(lower);
		}
		/// <summary>
		/// For handling right as border
		/// </summary>
		/// <returns></returns>
		public bool IsRightHigher()
		{
			return upper == uint.MaxValue;
		}
		/// <summary>
		/// Gets right border as GUID
		/// </summary>
		/// <returns></returns>
		public string GetRightBound()
		{
			return GetPowershellLimitedInt64(upper);
		}

		static void Swap(byte[] arr,int pos1, int pos2)
		{
			byte tmp = arr[pos1];
			arr[pos1] = arr[pos2];
			arr[pos2] = tmp;
		}

		static string GetPowershellLimitedInt64(uint val)
		{
			// Only the first four bytes carry the value; the rest stay zero, except at
			// uint.MaxValue, where all 16 bytes are filled to give the largest GUID.
			byte[] valBytes = new byte[16];
			using (var strm = new MemoryStream(valBytes))
			using (var wrt = new BinaryWriter(strm))
			{
				wrt.Write(val);
				if(val == uint.MaxValue)
				{
					wrt.Write(uint.MaxValue);
					wrt.Write(uint.MaxValue);
					wrt.Write(uint.MaxValue);
					
				}
				wrt.Flush();
				// Reverses the first four bytes, so the GUID's bytes start with the value high byte
				// first and GUIDs compared byte by byte keep the order of the values: 1 becomes
				// 01000000-0000-....
				Swap(valBytes, 0, 3);
				Swap(valBytes, 1, 2);
				
			}
			return (new Guid(valBytes).ToString());
		}
	}
}
