/*
 * Marks a class as a sendable statistics object and gives the name and node type of its top
 * element.
 */
using System;

namespace Ellavan.Common.CollectorStatistics
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class StatisticsRootAttribute : Attribute
	{
	    private readonly string _name;
        private readonly string _type;

		/// <summary>
		/// When no type is passed, the element type is "UsageActivityFrame".
		/// </summary>
		public StatisticsRootAttribute(string name, string type = "UsageActivityFrame")
		{
			_name = name;
			_type = type;
		}

		public string Name
		{
			get
			{
			    return _name;
			}
		}

		public string Type
		{
			get
			{
			    return _type;
			}
		}
    }
}
