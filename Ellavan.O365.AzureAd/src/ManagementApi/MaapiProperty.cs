/*
 * A named property that holds previous and current value lists. Both lists are created empty and
 * exposed only through getters, so callers fill them in place.
 */
namespace Ellavan.O365.AzureAd.ManagementApi
{
	using System.Collections.Generic;
	using Ellavan.Common.Services;
	public class MaapiProperty
	{
		private string name;
		private readonly List<string> previousValue = new List<string>();
		private readonly List<string> currentValue = new List<string>();
		public MaapiProperty()
		{
		}
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
		public List<string> PreviousValue
		{
			get
			{
				return previousValue;
			}
		}
		public List<string> CurrentValue
		{
			get
			{
				return currentValue;
			}
		}
		/// <summary>
		/// Returns the first value of the preferred list and falls back to the other list, or
		/// returns string.Empty when both are empty. For example, with current [] and previous
		/// ["x"], the default call returns "x". With both lists non-empty and startWithCurrentValue
		/// false, it returns previous[0].
		/// </summary>
		public string GetSingleValue(bool startWithCurrentValue = true)
		{
			string text = string.Empty;
			if (startWithCurrentValue)
			{
				if (CurrentValue.IsAny())
				{
					text = CurrentValue[0];
				}
				else if (PreviousValue.IsAny())
				{
					text = PreviousValue[0];
				}
			}
			else
			{
				if (PreviousValue.IsAny())
				{
					text = PreviousValue[0];
					return text;
				}
				if (CurrentValue.IsAny())
				{
					text = CurrentValue[0];
				}
			}
			return text;
		}
	}
}
