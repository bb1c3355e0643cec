/*
 * Holds the matching tuning values found under the MatchingSettings element of the core settings:
 * SQL and bulk-copy timeouts, a bulk-copy retry count and delay, batch sizes and limits, four
 * intervals, and a RecordNamesMapping. Defaults come from field initializers, which run before the
 * constructor, so XmlSerializer overrides only the values present in the XML. The four intervals
 * are serialized as plain ints through the Internal properties. The XmlIgnore TimeSpan properties
 * convert to and from them with TimeSpanConvertor.ConverTo. No setter validates, so zero or
 * negative values are stored as given.
 */
using System;
using System.Xml.Serialization;
using Ellavan.CommonAPI.Common;

namespace Ellavan.DataClassification
{
	public class MatchingSettings
	{
		/// <summary>
		/// Defaults to 1200 from _sqlCommandTimeout. The delete-hidden-objects and
		/// calculate-required-attributes commands have their own timeouts, defaulting to 3600 and
		/// 7200, rather than sharing this one.
		/// </summary>
		[XmlElement(ElementName = "SqlCommandTimeout")]
		public int SqlCommandTimeout
        {
			get
            {
				return _sqlCommandTimeout;
            }
			set
            {
				_sqlCommandTimeout = value;
            }
		}

		[XmlElement(ElementName = "SqlDeleteHiddenObjectsCommandTimeout")]
		public int SqlDeleteHiddenObjectsCommandTimeout
        {
			get
            {
				return _sqlDeleteHiddenObjectsCommandTimeout;
            }
			set
            {
				_sqlDeleteHiddenObjectsCommandTimeout = value;
            }
		}

		[XmlElement(ElementName = "BulkCopyTimeout")]
		public int BulkCopyTimeout
        {
			get
            {
				return _bulkCopyTimeout;
            }
			set
            {
				_bulkCopyTimeout = value;
            }
		}

		/// <summary>
		/// Defaults to 3. The paired delay below defaults to 600, and nothing in this class ties
		/// either value to BulkCopyTimeout.
		/// </summary>
		[XmlElement(ElementName = "FailedBulkCopyRetryCount")]
		public int FailedBulkCopyRetryCount
        {
			get
            {
				return _failedBulkCopyRetryCount;
            }
			set
            {
				_failedBulkCopyRetryCount = value;
            }
		}

		[XmlElement(ElementName = "FailedBulkCopyRetryDelaySeconds")]
		public int FailedBulkCopyRetryDelaySeconds
        {
			get
            {
				return _failedBulkCopyRetryDelaySeconds;
            }
			set
            {
				_failedBulkCopyRetryDelaySeconds = value;
            }
		}

		/// <summary>
		/// The batch and limit defaults range from 2000 for CacheBatch up to 1000000 for
		/// IncrementalUpdateDataObjectsLimit. Each is an int, so an XML value above int.MaxValue
		/// makes deserialization fail.
		/// </summary>
		[XmlElement(ElementName = "DataClassificationPageBatch")]
		public int DataClassificationPageBatch
        {
			get
            {
				return _dataClassificationPageBatch;
            }
			set
            {
				_dataClassificationPageBatch = value;
            }
		}

		[XmlElement(ElementName = "ClassesBatch")]
		public int ClassesBatch
        {
			get
            {
				return _classesBatch;
            }
			set
            {
				_classesBatch = value;
            }
		}

		[XmlElement(ElementName = "BulkCopyBatch")]
		public int BulkCopyBatch
        {
			get
            {
				return _bulkCopyBatch;
            }
			set
            {
				_bulkCopyBatch = value;
            }
		}

		[XmlElement(ElementName = "CacheBatch")]
		public int CacheBatch
        {
			get
            {
				return _cacheBatch;
            }
			set
            {
				_cacheBatch = value;
            }
		}

		/// <summary>
		/// Shares its element name with the TimeSpan property DataSourceQueueInterval, but that
		/// property is XmlIgnore, so only this int is written. Defaults to 7200.
		/// </summary>
		[XmlElement(ElementName = "DataSourceQueueInterval")]
		public int InternalDataSourceQueueInterval
        {
			get
            {
				return _internalDataSourceQueueInterval;
            }
			set
            {
				_internalDataSourceQueueInterval = value;
            }
		}

		[XmlElement(ElementName = "DataSettingsReadInterval")]
		public int InternalDataSettingsReadInterval
        {
			get
            {
				return _internalDataSettingsReadInterval;
            }
			set
            {
				_internalDataSettingsReadInterval = value;
            }
		}

		[XmlElement(ElementName = "ForceUploadDataInterval")]
		public int InternalForceUploadDataInterval
        {
			get
            {
				return _internalForceUploadDataInterval;
            }
			set
            {
				_internalForceUploadDataInterval = value;
            }
		}

		/// <summary>
		/// Defaults to 60, the same value the user configuration constructor gives each
		/// Connection.ConnectTimeout. They are separate settings, and nothing in this code links
		/// them.
		/// </summary>
		[XmlElement(ElementName = "EllavanAuditorConnectionTimeout")]
		public int EllavanAuditorConnectionTimeout
        {
			get
            {
				return _ellavanAuditorConnectionTimeout;
            }
			set
            {
				_ellavanAuditorConnectionTimeout = value;
            }
		}

		[XmlElement(ElementName = "DataClassificationConnectionTimeout")]
		public int DataClassificationConnectionTimeout
        {
			get
            {
				return _dataClassificationConnectionTimeout;
            }
			set
            {
				_dataClassificationConnectionTimeout = value;
            }
		}

		[XmlElement(ElementName = "UpdateNewHiddenBatch")]
		public int UpdateNewHiddenBatch
        {
			get
            {
				return _updateNewHiddenBatch;
            }
			set
            {
				_updateNewHiddenBatch = value;
            }
		}

		[XmlElement(ElementName = "SqlCalculateRequiredAttributesCommandTimeout")]
		public int SqlCalculateRequiredAttributesCommandTimeout
        {
			get
            {
				return _sqlCalculateRequiredAttributesCommandTimeout;
            }
			set
            {
				_sqlCalculateRequiredAttributesCommandTimeout = value;
            }
		}
		[XmlElement(ElementName = "UpdateObjectsCountByClassesRowsPerBatch")]
		public int UpdateObjectsCountByClassesRowsPerBatch
		{
			get
			{
				return _updateObjectsCountByClassesRowsPerBatch;
			}
			set
			{
				_updateObjectsCountByClassesRowsPerBatch = value;
			}
		}

		[XmlElement(ElementName = "IncrementalUpdateDataObjectsLimit")]
		public int IncrementalUpdateDataObjectsLimit
        {
			get
            {
				return _incrementalUpdateDataObjectsLimit;
            }
			set
            {
				_incrementalUpdateDataObjectsLimit = value;
            }
		}

		[XmlElement(ElementName = "HealthLogNotificationInterval")]
		public int InternalHealthLogNotificationInterval
        {
			get
            {
				return _internalHealthLogNotificationInterval;
            }
			set
            {
				_internalHealthLogNotificationInterval = value;
            }
		}

		/// <summary>
		/// The constructor creates this object, so it is non-null unless the XML or a caller
		/// replaces it. A present RecordNamesMapping element is deserialized into a new object.
		/// </summary>
		[XmlElement(ElementName = "RecordNamesMapping")]
		public RecordNamesMapping RecordNamesMapping
        {
			get
            {
				return _recordNamesMapping;
            }
			set
            {
				_recordNamesMapping = value;
            }
		}

		/// <summary>
		/// Converts on every get and set instead of caching, so changes made through
		/// InternalDataSettingsReadInterval (default 300) show up here at once.
		/// </summary>
		[XmlIgnore]
		public TimeSpan DataSettingsReadInterval
        {
			get
            {
				return TimeSpanConvertor.ConverTo(InternalDataSettingsReadInterval);
            }
			set
            {
				InternalDataSettingsReadInterval = TimeSpanConvertor.ConverTo(value);
            }
		}

		[XmlIgnore]
		public TimeSpan DataSourceQueueInterval
        {
			get
            {
				return TimeSpanConvertor.ConverTo(InternalDataSourceQueueInterval);
            }
			set
            {
				InternalDataSourceQueueInterval = TimeSpanConvertor.ConverTo(value);
            }
		}

		[XmlIgnore]
		public TimeSpan ForceUploadDataInterval
        {
			get
            {
				return TimeSpanConvertor.ConverTo(InternalForceUploadDataInterval);
            }
			set
            {
				InternalForceUploadDataInterval = TimeSpanConvertor.ConverTo(value);
            }
		}

		/// <summary>
		/// Backed by InternalHealthLogNotificationInterval, which defaults to 86400. Setting the
		/// TimeSpan writes the converted int straight to that property.
		/// </summary>
		[XmlIgnore]
		public TimeSpan HealthLogNotificationInterval
        {
			get
            {
				return TimeSpanConvertor.ConverTo(InternalHealthLogNotificationInterval);
            }
			set
            {
				InternalHealthLogNotificationInterval = TimeSpanConvertor.ConverTo(value);
            }
		}

		/// <summary>
		/// Only RecordNamesMapping needs creating here, because the int defaults come from the
		/// field initializers.
		/// </summary>
		public MatchingSettings()
        {
			this.RecordNamesMapping = new RecordNamesMapping();
		}

		private RecordNamesMapping _recordNamesMapping;

		/// <summary>
		/// These initializers supply every numeric default. Changing one here changes what a
		/// settings file without that element produces.
		/// </summary>
		private int _sqlCommandTimeout = 1200;

		private int _sqlDeleteHiddenObjectsCommandTimeout = 3600;

		private int _bulkCopyTimeout = 600;

		private int _failedBulkCopyRetryCount = 3;

		private int _failedBulkCopyRetryDelaySeconds = 600;

		private int _dataClassificationPageBatch = 500000;

		private int _classesBatch = 30000;

		private int _bulkCopyBatch = 10000;

		private int _cacheBatch = 2000;

		private int _internalDataSourceQueueInterval = 7200;

		private int _internalDataSettingsReadInterval = 300;

		private int _internalForceUploadDataInterval = 604800;

		private int _ellavanAuditorConnectionTimeout = 60;

		private int _dataClassificationConnectionTimeout = 60;

		private int _updateNewHiddenBatch = 500000;

		private int _sqlCalculateRequiredAttributesCommandTimeout = 7200;

		private int _updateObjectsCountByClassesRowsPerBatch = 50000;

		private int _incrementalUpdateDataObjectsLimit = 1000000;

		private int _internalHealthLogNotificationInterval = 86400;
	}
}
