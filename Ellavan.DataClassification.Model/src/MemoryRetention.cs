/*
 * Holds two limits, serialized as HandleCountLimit and WorkingSetLimit, both zero unless set.
 * WorkingSet is a long so it can hold the core default of 2147483648, one above int.MaxValue.
 */
using System.Xml.Serialization;

namespace Ellavan.DataClassification
{
	public class MemoryRetention
	{
		[XmlElement(ElementName = "HandleCountLimit")]
		public int HandleCount
        {
			get
            {
				return _handleCount;
            }
			set
            {
				_handleCount = value;
            }
		}

		[XmlElement(ElementName = "WorkingSetLimit")]
		public long WorkingSet
        {
			get
            {
				return _workingSet;
            }
			set
            {
				_workingSet = value;
            }
		}

		private int _handleCount;

		private long _workingSet;
	}
}
