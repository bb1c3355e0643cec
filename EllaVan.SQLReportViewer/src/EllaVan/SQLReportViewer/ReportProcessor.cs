/*
 * Prepares report runs: it fills DateTime parameter defaults from a time range and asks
 * SharedFuncs whether a report returns data. Both methods are virtual, so subclasses can replace
 * either step.
 */
using System;
using EllaVan.SQLReportViewer.Subscription;

namespace EllaVan.SQLReportViewer
{
    public class ReportProcessor
    {
        #region Report Processor Implementation
        /// <summary>
        /// DateTime.MinValue and MaxValue mean that a bound is not set; a parameter name is matched
        /// by a lowercase substring, so "FromToday" gets the from value first and is then
        /// overwritten by to.
        /// </summary>
        public virtual void ProcessReportParameters(
            DateTime from,
            DateTime to,
            string productName,
            string managedObejct,
            ReportParametersSet parametersSet)
        {
            foreach (ReportParameterInfoEx param in parametersSet.ReportParameters)
            {
                if (param.DataType == Microsoft.Reporting.WinForms.ParameterDataType.DateTime)
                {
                    if (param.Name.ToLower().Contains("from") && from != DateTime.MinValue && from != DateTime.MaxValue)
                    {
                        // ToString uses the current culture's date format.
                        param.DefaultValue.Value = from.ToString();
                    }

                    if (param.Name.ToLower().Contains("to") && to != DateTime.MinValue && to != DateTime.MaxValue)
                    {
                        param.DefaultValue.Value = to.ToString();
                    }
                }
            }
        }

        public virtual bool ContainsData(
            string reportServerUrl, Report report, ReportParametersSet parameters)
        {
            return SharedFuncs.ReportContainsData(reportServerUrl, report, parameters);
        }

        #endregion
    }
}
