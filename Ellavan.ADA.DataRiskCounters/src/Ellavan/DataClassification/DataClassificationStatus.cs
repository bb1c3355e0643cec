/*
 * Maps a data-classification scan status to and from XML. Its times are kept as UTC text and
 * exposed as local DateTime properties that convert on each access. The static Has checks show
 * whether that text exists, since reading a property whose text is empty throws.
 */
using System;
using System.Xml.Serialization;
using Ellavan.CommonAPI.Common;

namespace Ellavan.DataClassification
{
    [XmlRoot("DataClassificationStatus", Namespace = null, IsNullable = false)]
    public class DataClassificationStatus
    {
        /// <summary>
        /// Keeps LastScanStatus non-null even when the XML lacks that element.
        /// </summary>
        public DataClassificationStatus()
        {
            LastScanStatus = new LastScanStatus();
        }

        [XmlElement(ElementName = "LastScanStatus")]
        public LastScanStatus LastScanStatus { get; set; }
    }

    public class LastScanStatus
    {
        [XmlElement(ElementName = "DataObjectID")]
        public int DataObjectId { get; set; }

        [XmlElement(ElementName = "ClassifyDateTime")]
        public string ClassifyDateTimeText { get; set; }

        [XmlElement(ElementName = "EndDateTimeOfUploadData")]
        public string EndDateTimeOfUploadDataText { get; set; }

        [XmlIgnore]
        public DateTime ClassifyDateTime
        {
            // Parse throws ArgumentException on empty or unmatched text; its result has
            // unspecified kind, which ToLocalTime treats as UTC.
            get => IsoDateTimeParser.Parse(ClassifyDateTimeText, IsoDateTimeParser.IsoFormatType.MillisecondFormat).ToLocalTime();
            // ToUniversalTime treats an unspecified-kind value as local.
            set => ClassifyDateTimeText = IsoDateTimeParser.ToString(value.ToUniversalTime(), IsoDateTimeParser.IsoFormatType.MillisecondFormat);
        }

        [XmlIgnore]
        public DateTime EndDateTimeOfUploadData
        {
            get => IsoDateTimeParser.Parse(EndDateTimeOfUploadDataText, IsoDateTimeParser.IsoFormatType.MillisecondFormat).ToLocalTime();
            set => EndDateTimeOfUploadDataText = IsoDateTimeParser.ToString(value.ToUniversalTime(), IsoDateTimeParser.IsoFormatType.MillisecondFormat);
        }

        public static bool HasStatus(LastScanStatus lastStatus)
        {
            return !string.IsNullOrEmpty(lastStatus.ClassifyDateTimeText);
        }

        public static bool HasEndDateTimeOfUploadData(LastScanStatus lastStatus)
        {
            return  !string.IsNullOrEmpty(lastStatus.EndDateTimeOfUploadDataText);
        }
    }
}
