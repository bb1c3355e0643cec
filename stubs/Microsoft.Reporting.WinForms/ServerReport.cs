// Stands in for Microsoft.Reporting.WinForms.ServerReport and LocalReport (SQL Server Reporting Services
// viewer; not served). Called members only. ServerReport speaks the report server's URL-access
// protocol over HTTP: {ReportServerUrl}?{ReportPath}&rs:Command=Render&rs:Format=…&name=value…; an
// error page of the server ("rsItemNotFound", …) becomes a ReportServerException with that code.
// GetParameters reads the parameters the report declares from its definition on the server
// (rs:Command=GetReportDefinition), with the values set through SetParameters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Reporting.WinForms
{
    public class ServerReport
    {
        private readonly List<ReportParameter> parameters = new List<ReportParameter>();

        public ServerReport()
        {
            Timeout = 600000;
        }

        public Uri ReportServerUrl { get; set; }

        public string ReportPath { get; set; }

        public int Timeout { get; set; }

        public void SetParameters(IEnumerable<ReportParameter> values)
        {
            foreach (ReportParameter value in values)
            {
                parameters.RemoveAll(p => p.Name == value.Name);
                parameters.Add(value);
            }
        }

        public ReportParameterInfoCollection GetParameters()
        {
            System.Xml.XmlDocument definition = new System.Xml.XmlDocument();
            definition.LoadXml(Get(ItemUrl("GetReportDefinition").ToString()));
            ReportParameterInfoCollection result = LocalReport.ReadParameters(definition);
            foreach (ReportParameterInfo info in result)
                foreach (ReportParameter parameter in parameters.FindAll(p => p.Name == info.Name))
                    foreach (string value in parameter.Values)
                        info.Values.Add(value);
            return result;
        }

        /// <summary>The URL-access address of the report with the given command.</summary>
        private StringBuilder ItemUrl(string command)
        {
            StringBuilder url = new StringBuilder(ReportServerUrl.ToString().TrimEnd('/'));
            url.Append('?').Append(Uri.EscapeDataString(ReportPath ?? string.Empty).Replace("%2F", "/"));
            return url.Append("&rs:Command=").Append(command);
        }

        /// <summary>The URL-access address of the report in the given format, with its parameters.</summary>
        internal string RenderUrl(string format)
        {
            StringBuilder url = ItemUrl("Render");
            url.Append("&rs:Format=").Append(Uri.EscapeDataString(format));
            foreach (ReportParameter parameter in parameters)
                foreach (string value in parameter.Values)
                    url.Append('&').Append(Uri.EscapeDataString(parameter.Name)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
            return url.ToString();
        }

        internal string Render(string format)
        {
            return Get(RenderUrl(format));
        }

        private string Get(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.UseDefaultCredentials = true;
            if (Timeout >= 0)
                request.Timeout = Timeout;
            try
            {
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                    throw;
                string body;
                using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                    body = reader.ReadToEnd();
                Match code = Regex.Match(body, @"\brs[A-Z][A-Za-z]+\b");
                throw new ReportServerException(body, code.Success ? code.Value : null, ex);
            }
        }
    }

    public class LocalReport
    {
        public string ReportPath { get; set; }

        public bool EnableHyperlinks { get; set; }

        /// <summary>The report parameters declared in the RDL file at ReportPath (name, type, prompt, multi-value).</summary>
        public ReportParameterInfoCollection GetParameters()
        {
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.Load(ReportPath);
            return ReadParameters(document);
        }

        /// <summary>The report parameters a report definition (RDL) declares.</summary>
        internal static ReportParameterInfoCollection ReadParameters(System.Xml.XmlDocument document)
        {
            ReportParameterInfoCollection result = new ReportParameterInfoCollection();
            foreach (System.Xml.XmlNode node in document.GetElementsByTagName("ReportParameter"))
            {
                ReportParameterInfo info = new ReportParameterInfo { Name = node.Attributes["Name"].Value };
                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    if (child.LocalName == "DataType")
                        info.DataType = (ParameterDataType)Enum.Parse(typeof(ParameterDataType), child.InnerText, true);
                    else if (child.LocalName == "Prompt")
                        info.Prompt = child.InnerText;
                    else if (child.LocalName == "MultiValue")
                        info.MultiValue = bool.Parse(child.InnerText);
                }
                result.Add(info);
            }
            return result;
        }
    }
}
