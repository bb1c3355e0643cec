// Part of Ellavan.IUT.Library, missing from the tree and written from its caller (005
// InactiveUserReportMailer): a mail report's template, an XML file
// <MailReport><Subject>…</Subject><Header>…</Header></MailReport> (see Templates/). Subject and
// header may hold %ManObj% and %MP_Name%.
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Ellavan.IUT.Library
{
    public class CustomMailReportIut
    {
        /// <summary>The template's subject; empty where it has none (the mailer then takes its default).</summary>
        public string Subject { get; private set; }

        /// <summary>The text above the report's user table; empty where the template has none.</summary>
        public string Header { get; private set; }

        /// <summary>
        /// Reads the template. A missing file gives an empty subject and header, so the report goes
        /// out with the defaults. The callers pass the version flag; nothing read here depends on it.
        /// </summary>
        public CustomMailReportIut(string pathReportTemplate, bool fullVersion)
        {
            Subject = string.Empty;
            Header = string.Empty;
            if (!File.Exists(pathReportTemplate))
            {
                Trace.TraceWarning("Report template {0} not found, the defaults are used", pathReportTemplate);
                return;
            }
            var doc = new XmlDocument();
            doc.Load(pathReportTemplate);
            Subject = doc.SelectSingleNode("/MailReport/Subject")?.InnerText.Trim() ?? string.Empty;
            Header = doc.SelectSingleNode("/MailReport/Header")?.InnerText.Trim() ?? string.Empty;
        }
    }
}
