/*
 * Checks whether a report on a Reporting Services server returns data, and starts a separate
 * uploading executable. ReportContainsData asks the server for its rendering extensions and picks
 * a PDF one. It renders the report with the given parameters, then hands the bytes to the PDF
 * checks, which decode them as UTF-8 and search for eight localized strings.
 * RunReportUploadingProcess finds the executable beside the running assembly, builds quoted switch
 * arguments and waits until the child process ends.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Reporting.WinForms;
using EllaVanLib;

namespace EllaVan.SQLReportViewer.Subscription
{
	public class SharedFuncs
	{
		/// <summary>
		/// True when the parameter lists more than one valid value; a null ValidValues list or a
		/// single entry gives false.
		/// </summary>
		public static bool IsParameterMultiValued(ReportParameterInfo parameter)
		{
			return (parameter.ValidValues != null) && parameter.ValidValues.Count > 1;
		}

		/// <summary>
		/// Needs both more than one valid value and the MultiValue flag, so a parameter allowing
		/// multiple values but offering at most one valid value is not multi-choice.
		/// </summary>
		public static bool IsParameterMultiChoice(ReportParameterInfo parameter)
		{
			return (IsParameterMultiValued(parameter) && parameter.MultiValue);
		}

        private const String PdfFormatName = "PDF";
        private static readonly String PdfExtensionName = "PDF";

        /// <summary>
        /// Matches an extension whose name or rendering format equals the PDF constants; it is used
        /// with List.Find, so the first match wins.
        /// </summary>
        private static Predicate <AvailableReportExtension> PdfExtentionMatcher
            = delegate(AvailableReportExtension extension)
            {
                return (
                    ((extension.Name == PdfFormatName) || (extension.Name == PdfExtensionName))
                    ||
                    ((extension.RenderingExtensionFormat == PdfExtensionName))
                    );
            };

        /// <summary>
        /// Null or zero-length output counts as no data and is never decoded.
        /// </summary>
        private static bool ReportContainsDataInPdf(byte[] rendererdReport)
        {
            bool result = false;
            if (rendererdReport == null || rendererdReport.Length == 0)
                return result;
            result = ReportContainsDataInPdf(Encoding.UTF8.GetString(rendererdReport));
            return result;
        }

        /// <summary>
        /// Returns true only when the text is non-empty and none of the localized patterns occurs
        /// in it, compared ordinally and ignoring case; a single hit means no data.
        /// </summary>
        private static bool ReportContainsDataInPdf(string rendererdReport)
        {
            string[] strings = new string[]
            {
                LocalizedResources.LocalizedString40(),
                LocalizedResources.LocalizedString41(),
                LocalizedResources.LocalizedString42(),
                LocalizedResources.LocalizedString43(),
                LocalizedResources.LocalizedString44(),
                LocalizedResources.LocalizedString45(),
                LocalizedResources.LocalizedString46(),
                LocalizedResources.LocalizedString47(),
            };
            List<string> searchPatterns = new List<string>(strings);
            bool reportHasSearchPattern = searchPatterns.Exists(
                delegate(string pattern)
                {
                    return (rendererdReport.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) != -1);
                });
            return (!String.IsNullOrEmpty(rendererdReport) && !reportHasSearchPattern);
        }

        /// <summary>
        /// Throws when the server offers no PDF renderer, so in that case callers get an exception
        /// rather than false.
        /// </summary>
        public static bool ReportContainsData(string reportServerUrl, Report report, ReportParametersSet parametersSet)
        {
            ReportRenderer renderer = new ReportRenderer(reportServerUrl);
            List<AvailableReportExtension> pdfExtentions = renderer.GetRenderingExtensions(report);
            AvailableReportExtension extension = pdfExtentions.Find(PdfExtentionMatcher);
            if (extension == null)
                throw new Exception(String.Format(Strings.SSRSPdfNoRenderers, reportServerUrl));

            byte[] rendererdReport = renderer.RenderReport(report, extension, parametersSet);
            return ReportContainsDataInPdf(rendererdReport);
        }

        public static void InitializeSRS(ServerReport serverReport, string reportServerUrl, Report report)
        {
            serverReport.ReportServerUrl = new Uri(reportServerUrl);
            serverReport.ReportPath = SRSReporting.ReportSRSPath(report);
        }

        /// <summary>
        /// Runs the uploading executable synchronously, so the calling thread is blocked until the
        /// child process exits.
        /// </summary>
        public static void RunReportUploadingProcess(string managedObjectName, string providerName)
        {
            const string managedObjectNameParameter = Constants.CommandLineSwitches.ManagedObject;
            const string providerParameter = Constants.CommandLineSwitches.Provider;
            const string switchIndicator = Constants.CommandLineSwitches.SwitchIndicator;
            const string exeName = Constants.CommandLineSwitches.ExeName;

            char argumentIndicator = '=';
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo();

            processStartInfo.WorkingDirectory = fileInfo.DirectoryName;
            processStartInfo.FileName = exeName;
            // The executable must sit in the same folder as this assembly, otherwise
            // FileNotFoundException is thrown before anything starts.
            if (!System.IO.File.Exists(System.IO.Path.Combine(processStartInfo.WorkingDirectory, processStartInfo.FileName)))
                throw new System.IO.FileNotFoundException("The file \"" + System.IO.Path.Combine(processStartInfo.WorkingDirectory, processStartInfo.FileName) + "\" is not found.");
            string commandLineSwitches = @"{0}{1}{2}{3}"; 
            // Joins the switch indicator, the switch name, '=' and the quoted value with no
            // spaces, so for the value Obj the argument ends in ="Obj".
            string arguments = String.Format(commandLineSwitches, switchIndicator, managedObjectNameParameter, argumentIndicator, QuoteArgument(managedObjectName));

            // The provider switch is added after a space, and only for a non-empty name.
            if (!String.IsNullOrEmpty(providerName))
                arguments += String.Format(@" {0}{1}{2}{3}", switchIndicator, providerParameter, argumentIndicator, QuoteArgument(providerName));
                    
            processStartInfo.Arguments = arguments;
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = true;
            processStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

            System.Diagnostics.Process proc = System.Diagnostics.Process.Start(processStartInfo);
            proc.WaitForExit();
        }

        /// <summary>
        /// Escapes embedded quotes and doubles a trailing backslash so the closing quote is not
        /// read as escaped; for example a"b\ becomes "a\"b\\", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            string escaped = (value ?? String.Empty).Replace("\"", "\\\"");
            if (escaped.EndsWith("\\"))
                escaped += "\\";
            return "\"" + escaped + "\"";
        }

    }
}
