/*
 * Hides Boolean report parameters whose lowercased name contains either of two looked-up
 * substrings. It edits the set in place and returns that same set.
 */
using System;
using Microsoft.Reporting.WinForms;
using EllaVan.SQLReportViewer.Subscription;


internal sealed class HiddenParameterFilter : ReportParametersHandler {
    public override ReportParametersSet ProcessParameters(ReportParametersSet parametersSet) {
        foreach (ReportParameterInfoEx parameter in parametersSet.ReportParameters) {
            // Parameters of other types, and Boolean ones with no match, keep their current
            // visibility. Nothing here makes a parameter visible.
            if (parameter.DataType == ParameterDataType.Boolean) {
                if (parameter.Name.ToLower().Contains(StringDecoder.LookupString(-310033424)) || parameter.Name.ToLower().Contains(StringDecoder.LookupString(-310033429))) {
                    parameter.Visible = false;
                }
            }
        }
        return parametersSet;
    }
}
