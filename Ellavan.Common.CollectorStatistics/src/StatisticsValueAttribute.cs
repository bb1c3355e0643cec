/*
 * Marks a property whose value is written as a named child element, or as a nested subtree, when
 * its statistics object is sent.
 */
using System;

namespace Ellavan.Common.CollectorStatistics
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class StatisticsValueAttribute : Attribute
    {
        private readonly string _name;
        private readonly string _type;

        /// <summary>
        /// When no type is passed, the child node type is "UsageActivityFrame".
        /// </summary>
        public StatisticsValueAttribute(string name, string type = "UsageActivityFrame")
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
