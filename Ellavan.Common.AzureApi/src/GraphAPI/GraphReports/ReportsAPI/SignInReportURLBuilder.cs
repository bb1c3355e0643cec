/*
 * Builds the sign-in audit log URL with an optional filter clause, following the same pattern as
 * MsGraphSignInReportURLBuilder. It differs in base address, allow-list and reported API version,
 * and its date helpers filter on FilterParamCreatedDateTime. AddFilterParam checks each term name
 * against AllowedFilterParams, throws NotSupportedException for unknown names, and otherwise
 * appends the term. GetUrl delegates to BildRequest, which writes the base address and, only when
 * terms exist, the QuestionMark separator, Filter= and the terms joined with +And+ in insertion
 * order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Text;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.Common.AzureApi.GraphApi.GraphReports.ReportsAPI
{
    // The current version enum (Common), not the obsolete one of the enclosing GraphApi namespace.
    using GraphApiVersion = Ellavan.Common.AzureApi.Common.GraphApiVersion;

    public class SignInReportURLBuilder : IGraphAPIReportURLBuilder
    {
        /// <summary>
        /// Null until the first accepted term; BildRequest uses that null to skip the filter clause
        /// entirely.
        /// </summary>
        private List<IGraphAPIReportFilterParam> _filterParams = null;

        /// <summary>
        /// Unlike the Graph v1 builder, this list allows createdDateTime and userId instead of
        /// signinDateTime.
        /// </summary>
        private static readonly List<string> AllowedFilterParams = new List<string>()
        {
            "createdDateTime",
            "startswith",
            "and",
            "eq",
            "ge",
            "userId"
        };

        public string GetUrl()
        {
            return BildRequest();
        }
        /// <summary>
        /// Reports AzureAdGraphBeta regardless of the filters added.
        /// </summary>
        public GraphApiVersion GetApiVersion()
        {
            return GraphApiVersion.AzureAdGraphBeta;
        }

        private string BildRequest()
        {
            var buffer = new StringBuilder(256);
            buffer.Append(StringConstants.HttpsGraphMicrosoftcomAuditLogsSignIns);
            var firstItem = true;
            var paramseparator = StringConstants.QuestionMark;

            if (_filterParams == null)
                return buffer.ToString();

            buffer.Append(paramseparator);
            buffer.Append(StringConstants.Filter).Append('=');

            firstItem = true;
            // Example: an after term then a before term give
            // base?Filter=after-term+And+before-term, with the separators written by these
            // appends.
            foreach (var driveParam in _filterParams)
            {
                if (!firstItem)
                {
                    buffer.Append('+').Append(StringConstants.And).Append('+');
                }

                firstItem = false;
                buffer.Append(driveParam.ToUrlString());
            }

            return buffer.ToString();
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

        /// <summary>
        /// The cast holds because AddFilterParam returns this instance. The term uses le on the
        /// created date, converted to UTC.
        /// </summary>
        public SignInReportURLBuilder AddSigningBeforeParam(DateTime before)
        {
            return (SignInReportURLBuilder)AddFilterParam(new ReportFilterParameters.ReportFilterDateParam(StringConstants.FilterParamCreatedDateTime, before, ReportFilterParamOperator.le));
        }

        /// <summary>
        /// Uses ge; add both helpers to bound a range from both sides.
        /// </summary>
        public SignInReportURLBuilder AddSigningAfterParam(DateTime after)
        {
            return (SignInReportURLBuilder)AddFilterParam(new ReportFilterParameters.ReportFilterDateParam(StringConstants.FilterParamCreatedDateTime, after, ReportFilterParamOperator.ge));
        }
    }
}
