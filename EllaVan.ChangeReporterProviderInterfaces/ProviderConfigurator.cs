// Part of EllaVan.ChangeReporterProviderInterfaces, missing from the tree and written from the
// providers that derive from it (090 EXCRConfigurator/EXCRConfiguration): a provider's configuration
// for one managed object, kept by the console as XML text (ProviderConfiguration), and the part every
// provider's configuration shares: on/off and the mail recipients of its reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace EllaVan.ChangeReporterProviderInterfaces
{
    public abstract class ProviderConfigurator<T> where T : class, new()
    {
        public T Configuration { get; private set; } = new T();

        /// <summary>The text used when the console holds no configuration for the provider yet.</summary>
        public abstract string DefaultConfiguration { get; }

        /// <summary>
        /// Reads the configuration from its XML text; empty text reads DefaultConfiguration. Text that
        /// holds no configuration gives the defaults of T.
        /// </summary>
        public void Load(string configuration)
        {
            string text = string.IsNullOrEmpty(configuration) ? DefaultConfiguration : configuration;
            try
            {
                using (StringReader reader = new StringReader(text ?? string.Empty))
                    Configuration = (T)new XmlSerializer(typeof(T)).Deserialize(reader) ?? new T();
            }
            catch (InvalidOperationException)
            {
                Configuration = new T();
            }
        }

        /// <summary>The configuration as the XML text Load reads.</summary>
        public string Save()
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, Configuration);
                return writer.ToString();
            }
        }
    }

    /// <summary>A report recipient; only checked ones are sent reports.</summary>
    public class MailAddress
    {
        [XmlText]
        public string Mail { get; set; }

        [XmlAttribute("Checked")]
        public bool Checked { get; set; } = true;
    }

    public class MailRecipientsProvider
    {
        [XmlElement(ElementName = "EnableProvider")]
        public bool EnableProvider { get; set; }

        [XmlArray("MailAddresses"), XmlArrayItem("MailAddress")]
        public List<MailAddress> MailAddresses { get; set; } = new List<MailAddress>();

        /// <summary>The configuration as the console's summary shows it: the recipients.</summary>
        [XmlIgnore]
        public string ConfigStringRepresentation
        {
            get { return MailListToString(MailAddresses, "; "); }
        }

        /// <summary>The checked recipients' addresses joined by the separator.</summary>
        public static string MailListToString(List<MailAddress> mailAddresses, string separator)
        {
            return mailAddresses == null ? string.Empty : string.Join(separator, mailAddresses.Where(m => m.Checked).Select(m => m.Mail));
        }
    }
}
