/*
 * Holds the user settings document, root element DDCUserSettings. It groups connection settings
 * for the auditor and for data classification, meta information, and a taxonomy filter flag. The
 * constructor creates each nested object and gives both connections a ConnectTimeout of 60. A
 * fresh instance, or one deserialized from XML that lacks those elements, therefore has none of
 * these three members null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Ellavan.DataClassification
{
	[XmlRoot("DDCUserSettings", Namespace = null, IsNullable = false)]
	public class DataDiscoveryUserConfiguration
	{
		[XmlElement(ElementName = "EllavanAuditorSettings")]
		public EllavanAuditorSettings EllavanAuditorSettings
        {
			get
            {
				return _ellaVanAuditorSettings;
            }
			set
            {
				_ellaVanAuditorSettings = value;
            }
		}

		[XmlElement(ElementName = "DDCIntegrationSettings")]
		public DataClassificationSettings DataClassificationSettings
        {
			get
            {
				return _dataClassificationSettings;
            }
			set
            {
				_dataClassificationSettings = value;
            }
		}

		/// <summary>
		/// Neither this property nor FilterOutNonsensitiveTaxonomies has an XmlElement attribute,
		/// so XmlSerializer uses the property names as element names.
		/// </summary>
		public DdcMetaInformationSettings DdcMetaInformationSettings
        {
			get
            {
				return _ddcMetaInformationSettings;
            }
			set
            {
				_ddcMetaInformationSettings = value;
            }
		}

		public bool FilterOutNonsensitiveTaxonomies
        {
			get
            {
				return _filterOutNonsensitiveTaxonomies;
            }
			set
            {
				_filterOutNonsensitiveTaxonomies = value;
            }
		}

		public DataDiscoveryUserConfiguration()
        {
			this.EllavanAuditorSettings = new EllavanAuditorSettings()
			{
				Connection = new Connection()
				{
					ConnectTimeout = 60
				}
			};
			this.DataClassificationSettings = new DataClassificationSettings()
			{
				Connection = new Connection()
				{
					ConnectTimeout = 60
				}
			};
			this.DdcMetaInformationSettings = new DdcMetaInformationSettings();
		}

		private EllavanAuditorSettings _ellaVanAuditorSettings;

		private DataClassificationSettings _dataClassificationSettings;

		private DdcMetaInformationSettings _ddcMetaInformationSettings;

		/// <summary>
		/// Starts as true rather than the bool default, so filtering stays on unless the XML or a
		/// caller sets it to false.
		/// </summary>
		private bool _filterOutNonsensitiveTaxonomies = true;
	}
}
