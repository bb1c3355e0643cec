/*
 * Fills in a missing rendering format on an available report extension from a fixed mapping. Check
 * returns true only when the format was null or empty and the entry's Extension matched a key in
 * the mapping. In that case it sets RenderingExtensionFormat on the object passed in. It returns
 * false both when no repair was needed and when no mapping entry matched, so the caller cannot
 * tell these apart from the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using EllaVanLib;

namespace EllaVan.SQLReportViewer.Subscription
{
    public static class SubscriptionUpgrader
    {
        public static bool Check(AvailableReportExtension extension)
        {
            if (NeedToUpgrade(extension))
                return FillFormatOptions(extension);
            return false;
        }

        private static bool NeedToUpgrade(AvailableReportExtension extension)
        {
            // Only a null or empty format counts as needing repair; any non-empty value is left
            // untouched.
            return String.IsNullOrEmpty(extension.RenderingExtensionFormat);
        }

        private static Dictionary<string, string> GetMapping()
        {
            // Keys match case-insensitively, so "PDF" and "pdf" find the same entry. The
            // dictionary is rebuilt on each call. Add throws on a duplicate key, so the constants
            // used as keys must differ even ignoring case.
            Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            dictionary.Add(ReportViewerValues.CSVExtension, ReportViewerValues.CSVFormat);
            dictionary.Add(ReportViewerValues.XLSExtension, ReportViewerValues.XLSFormat);
            dictionary.Add(ReportViewerValues.ExcelOpenXmlFormatName, ReportViewerValues.XLSXFormat);
            dictionary.Add(ReportViewerValues.XMLFormatName, ReportViewerValues.XMLFormat);
            dictionary.Add(ReportViewerValues.RPXFormatName, ReportViewerValues.RPXExtension);
            dictionary.Add(ReportViewerValues.PDFFormatName, ReportViewerValues.PDFExtension);
            dictionary.Add(ReportViewerValues.HTMLFormatName, ReportViewerValues.HTMLExtension);
            dictionary.Add(ReportViewerValues.WordFormatName, ReportViewerValues.DOCXExtension);
            return dictionary;
        }

        private static bool FillFormatOptions(AvailableReportExtension extension)
        {
            Trace.TraceInformation(String.Format("Available report extension \"{0}\" ({1}) does not contain format option. Trying to recover...", extension.Name, extension.Extension));
            Dictionary<string, string> mapping = GetMapping();
            // The lookup uses extension.Extension against the keys, so an entry is repaired only
            // if its Extension equals one of these constants.
            if (mapping.ContainsKey(extension.Extension))
            {
                // Changes the caller's object in place; persisting the recovered format is left to
                // the caller.
                extension.RenderingExtensionFormat = mapping[extension.Extension];
                Trace.TraceInformation(String.Format("Successfully recovered format options with \"{0}\".", extension.RenderingExtensionFormat));
                return true;
            }
            // Leaves RenderingExtensionFormat empty, so a later Check tries the same recovery
            // again.
            Trace.TraceInformation(String.Format("The mapping for cases without format option has not been found."));
            return false;
        }
    }
}
