/*
 * Builds the v1.0 sign-in report URL for Microsoft Graph with an optional $filter-style clause.
 * Callers chain AddFilterParam or the date helpers, each of which checks the term name against an
 * allow-list and appends it. GetUrl then writes the base address and, when any term exists, the
 * QuestionMark separator and Filter= followed by the terms joined with +And+. Terms appear in the
 * order they were added, and duplicates are kept.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.Common.AzureApi.GraphApi.GraphReports.ReportsAPI
{
    // The current version enum (Common), not the obsolete one of the enclosing GraphApi namespace.
    using GraphApiVersion = Ellavan.Common.AzureApi.Common.GraphApiVersion;

    public class MsGraphSignInReportURLBuilder : IGraphAPIReportURLBuilder
    {
        /// <summary>
        /// Stays null until the first term is added, which is how GetUrl tells that no filter
        /// clause is needed.
        /// </summary>
        private List<IGraphAPIReportFilterParam> _filterParams = null;

        /// <summary>
        /// Names accepted by AddFilterParam; a term whose GetName is not listed throws
        /// NotSupportedException and is not stored.
        /// </summary>
        private static readonly List<string> AllowedFilterParams = new List<string>()
        {
            "signinDateTime",
            "startswith",
            "and",
            "eq",
            "ge"
        };

        /// <summary>
        /// Fixed, whatever filters were added.
        /// </summary>
        public GraphApiVersion GetApiVersion()
        {
            return GraphApiVersion.MsGraphV1;
        }

        public IGraphAPIReportURLBuilder AddFilterParam(IGraphAPIReportFilterParam filterParam)
        {
            if (!AllowedFilterParams.Contains(filterParam.GetName()))
            {
                throw new System.NotSupportedException();
            }

            if (_filterParams == null)
            {
                _filterParams = new List<IGraphAPIReportFilterParam>();
            }

            _filterParams.Add(filterParam);
            return this;
        }

        public string GetUrl()
        {
            var buffer = new StringBuilder(256);
            buffer.Append(StringConstants.HttpsGraphMicrosoftcomV1AuditLogssignins);
            var firstItem = true;
            var paramseparator = StringConstants.QuestionMark;

            // With no terms, the bare base address is returned and no separator is written.
            if (_filterParams == null)
                return buffer.ToString();

            buffer.Append(paramseparator);
            buffer.Append(StringConstants.Filter).Append('=');

            firstItem = true;
            foreach (var driveParam in _filterParams)
            {
                // Example: with terms A then B, the output is base, QuestionMark, Filter=A+And+B,
                // using the And constant.
                if (!firstItem)
                {
                    buffer.Append('+').Append(StringConstants.And).Append('+');
                }

                firstItem = false;
                buffer.Append(driveParam.ToUrlString());
            }

            return buffer.ToString();
        }

        /// <summary>
        /// The cast holds because AddFilterParam returns this instance. The date is made UTC by
        /// ReportFilterDateParam and uses the le operator.
        /// </summary>
        public MsGraphSignInReportURLBuilder AddSigningBeforeParam(DateTime before)
        {
            return (MsGraphSignInReportURLBuilder)AddFilterParam(new ReportFilterParameters.ReportFilterDateParam(StringConstants.FilterParamSignInDateTime, before, ReportFilterParamOperator.le));
        }

        /// <summary>
        /// Same as above with ge; calling both gives a from-to range joined by And.
        /// </summary>
        public MsGraphSignInReportURLBuilder AddSigningAfterParam(DateTime after)
        {
            return (MsGraphSignInReportURLBuilder)AddFilterParam(new ReportFilterParameters.ReportFilterDateParam(StringConstants.FilterParamSignInDateTime, after, ReportFilterParamOperator.ge));
        }
    }
}
