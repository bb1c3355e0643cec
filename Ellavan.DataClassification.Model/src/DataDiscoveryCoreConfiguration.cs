/*
 * Holds the core settings document, read and written by XmlSerializer under the root element
 * DDCCoreSettings: an on/off switch, a version string, matching settings and trace diagnostics.
 * The constructor fills in defaults before XmlSerializer sets any properties, so elements missing
 * from the XML keep those defaults. FileVersion is an XmlIgnore view that parses FileVersionText
 * on get and formats it on set. HasFileVersion is the check to make before reading it.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Ellavan.DataClassification
{
	[XmlRoot("DDCCoreSettings", Namespace = null, IsNullable = false)]
	public class DataDiscoveryCoreConfiguration
	{
		[XmlElement(ElementName = "FileVersion")]
		public string FileVersionText
        {
			get
            {
				return _fileVersion;
            }
			set
            {
				_fileVersion = value;
            }
		}

		[XmlElement(ElementName = "Enabled")]
		public bool Enabled
        {
			get
            {
				return _enabled;
            }
			set
            {
				_enabled = value;
            }
		}

		[XmlElement(ElementName = "MatchingSettings")]
		public MatchingSettings MatchingSettings
        {
			get
            {
				return _matchingSettings;
            }
			set
            {
				_matchingSettings = value;
            }
		}

		[XmlElement(ElementName = "Diagnostic")]
		public TraceDiagnostic TraceDiagnostic
        {
			get
            {
				return _diagnostic;
            }
			set
            {
				_diagnostic = value;
            }
		}

		/// <summary>
		/// new Version throws on a null or malformed FileVersionText, so check HasFileVersion
		/// first. Setting Version 1.2 stores the text 1.2.
		/// </summary>
		[XmlIgnore]
		public Version FileVersion
        {
			get
            {
				return new Version(FileVersionText);
            }
			set
            {
				FileVersionText = value.ToString();
            }
		}

		public static bool HasFileVersion(DataDiscoveryCoreConfiguration coreConfiguration)
        {
			return !(string.IsNullOrEmpty(coreConfiguration.FileVersionText));
        }

		public DataDiscoveryCoreConfiguration()
        {
			Enabled = true;
			// These retention values apply only when the Diagnostic element is absent. A present
			// element is deserialized into a new TraceDiagnostic, which replaces this one.
			this.TraceDiagnostic = new TraceDiagnostic()
			{
				MemoryRetention = new MemoryRetention()
				{
					HandleCount = 500,
					WorkingSet = 2147483648
				}
			};
			this.MatchingSettings = new MatchingSettings();
			// Must come after the assignment above, which creates the TraceDiagnostic this line
			// writes to.
			this.TraceDiagnostic.TraceLevel = TraceLevel.Info;
		}

		private string _fileVersion;

		private bool _enabled;

		private MatchingSettings _matchingSettings;

		private TraceDiagnostic _diagnostic;
	}
}
