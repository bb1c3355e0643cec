using Ellavan.Powershell.PowershellHelpers.PowershellGuidPaginator.Interfaces;
using System;
using System.Linq;

namespace Ellavan.Powershell.PowershellHelpers.PowershellGuidPaginator
{
	/// <summary>
	/// Defines how to split initial bounds and how much objects at same time we'll be selecting in powershell via Split<see cref="PowershellGuidBounds.Split(uint)"/> method
	/// , which should work flawless if you dont want to be concerned with exact parameters
	/// </summary>
	public class PowershellGuidPolicy : IPowershellGuidPolicy
	{
		uint initialSplitCount;
		uint splitCount;
		uint maxResultSize;
		PowershellGuidBounds initBounds;


		/// <summary>
		/// Constructor for line tool
		/// </summary>
		/// <param name="MaxResultSize">Maximum of PSObjects that will be returned from single call of powershell via <see cref="IPowershellConnection"/> interface. also this is param N for SplitQuery(N) operations
		///</param>
		/// <param name="initialSplitCount">initial split factor. upper and lower limits will be divided by this value</param>
		/// <param name="subsequentCount">each new divided chunk of newly split bounds will adopt this value for succeseding core of split. If even within such boundaries none are defined and yet items count in these bounds exceeds <see cref="MaxResultSize"/> - exception will be thrown to outworld</param>
		/// <param name="initBounds">Initializing <see cref="PowershellGuidBounds"/> - optional. Must be supplied to differ lookup policy for different object classes (Event and/or CLF Records)</param>
		public PowershellGuidPolicy(uint MaxResultSize, uint initialSplitCount,uint subsequentCount, PowershellGuidBounds initBounds=null)
		{
			// Values are stored as given; 0 or 1 for either split count makes Split throw when
			// DoCollect runs.
			this.maxResultSize = MaxResultSize;
			this.initialSplitCount = initialSplitCount;
			this.splitCount = subsequentCount;
			System.Diagnostics.Trace.TraceInformation(Strings.PolicyFixedParams + MaxResultSize.ToString() + Strings.PolicySplitParams
				+ initialSplitCount.ToString() + Strings.PolicySubsequentParams + subsequentCount.ToString());
			// Without explicit bounds the whole 32-bit prefix range is searched.
			if (initBounds == null) this.initBounds = new PowershellGuidBounds(uint.MinValue, uint.MaxValue);
			else this.initBounds = initBounds;
		}

		/// <summary>
		/// Gets initial estant boundary of interest
		/// </summary>
		public PowershellGuidBounds Bounds
		{
			get { return initBounds; }
		}


		/// <summary>
		/// Number of parts the initial bounds are cut into before the first query; must be at least
		/// 2.
		/// </summary>
		public uint InitialSplitCount
		{
			get { return initialSplitCount; }
		}

		/// <summary>
		/// Gets maximum object s that will be returned for single final <see cref="IPowershellConnection"/> script execution
		/// </summary>
		public uint MaxResultSize
		{
			get { return maxResultSize; }
		}

		/// <summary>
		/// SplitCount for next downswing threshold changes
		/// </summary>
		public uint SplitCount
		{
			get { return splitCount; }
		}
	}
}
