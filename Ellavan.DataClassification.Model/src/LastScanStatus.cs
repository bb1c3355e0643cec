/*
 * Records, for one data object id, two timestamps kept as text for XML: when classification ran
 * and when upload data ended. The DateTime properties are XmlIgnore views over that text. Their
 * setters convert to UTC and format with IsoDateTimeParser, and their getters parse and convert
 * back to local time, so text written through them is UTC. HasStatus and
 * HasEndDateTimeOfUploadData report whether each text is non-empty and belong before the getters.
 */
using System;
using System.Xml.Serialization;
using Ellavan.CommonAPI.Common;

namespace Ellavan.DataClassification
{
	public class LastScanStatus
	{
		[XmlElement(ElementName = "DataObjectID")]
		public int DataObjectId
        {
			get
            {
				return _dataObjectId;
            }
			set
            {
				_dataObjectId = value;
            }
		}

		[XmlElement(ElementName = "ClassifyDateTime")]
		public string ClassifyDateTimeText
        {
			get
            {
				return _classifyDateTime;
            }
			set
            {
				_classifyDateTime = value;
            }
		}

		[XmlElement(ElementName = "EndDateTimeOfUploadData")]
		public string EndDateTimeOfUploadDataText
        {
			get
            {
				return _endDateTimeOfUploadData;
            }
			set
            {
				_endDateTimeOfUploadData = value;
            }
		}

		[XmlIgnore]
		public DateTime ClassifyDateTime
        {
			get
            {
				// In a UTC+2 zone, a local 14:00 value is stored as 12:00 UTC text and read back
				// as 14:00 local.
				return IsoDateTimeParser.Parse(ClassifyDateTimeText, DateTimeFormatType).ToLocalTime();
            }
			set
            {
				ClassifyDateTimeText = IsoDateTimeParser.ToString(value.ToUniversalTime(), DateTimeFormatType);
            }
		}

		[XmlIgnore]
		public DateTime EndDateTimeOfUploadData
        {
			get
            {
				return IsoDateTimeParser.Parse(EndDateTimeOfUploadDataText, DateTimeFormatType).ToLocalTime();
            }
			set
            {
				EndDateTimeOfUploadDataText = IsoDateTimeParser.ToString(value.ToUniversalTime(), DateTimeFormatType);
            }
		}

		/// <summary>
		/// Reads a property of the argument, so a null lastStatus throws NullReferenceException.
		/// </summary>
		public static bool HasStatus(LastScanStatus lastStatus)
        {
			return !(string.IsNullOrEmpty(lastStatus.ClassifyDateTimeText));
        }

		public static bool HasEndDateTimeOfUploadData(LastScanStatus lastStatus)
        {
			return !(string.IsNullOrEmpty(lastStatus.EndDateTimeOfUploadDataText));
        }

		/// <summary>
		/// Both the parse and format calls use this constant, so the getters read back the same
		/// format the setters wrote.
		/// </summary>
		private const IsoDateTimeParser.IsoFormatType DateTimeFormatType = (IsoDateTimeParser.IsoFormatType)1;

		private int _dataObjectId;

		private string _classifyDateTime;

		private string _endDateTimeOfUploadData;
	}
}
