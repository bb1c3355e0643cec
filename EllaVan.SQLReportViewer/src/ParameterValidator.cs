/*
 * Checks a parameter set before a report runs. It finds the first query-based parameter with no
 * usable default, warns about it in a message box and passes its name to a callback. The predicate
 * delegate is cached in a static field on first use.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using EllaVan.SQLReportViewer.Subscription;


internal static class ParameterValidator {
    
    private static Predicate<ReportParameterInfoEx> unsetQueryParameterPredicate;

    public static bool ValidateQueryParameters(ReportParametersSet parametersSet, IWin32Window owner, Action<string> onMissing) {
        List<ReportParameterInfoEx> parameters = parametersSet.ReportParameters;

        if (unsetQueryParameterPredicate == null) {
            unsetQueryParameterPredicate = MatchesUnsetQueryParameter;
        }
        // Find returns the first matching parameter in list order. With two unset parameters, only
        // the first is reported, and the user sees one warning per validation.
        ReportParameterInfoEx found = parameters.Find(unsetQueryParameterPredicate);

        ReportParameterInfoEx missing = found;

        if (missing == null) {
            return true;
        }
        ShowMissingParameterWarning(missing, owner, onMissing);
        return false;
    }

    private static bool IsUnsetQueryParameter(ReportParameterInfoEx parameter) {
        if (!parameter.IsQueryBased) {
            return false;
        }
        // A query-based parameter counts as unset when its default value is null, empty or equal
        // to the hidden placeholder. Any other value passes.
        if (string.IsNullOrEmpty(parameter.DefaultValue.Value)) {
            return true;
        }
        // The placeholder match ignores case under the current culture, so a placeholder stored in
        // a different case still counts as unset.
        if (parameter.DefaultValue.Value.Equals(QueryBasedParameterConstants.HiddenQueryBasedParameterDefaultValue, StringComparison.CurrentCultureIgnoreCase)) {
            return true;
        }
        return false;
    }

    private static void ShowMissingParameterWarning(ReportParameterInfoEx parameter, IWin32Window owner, Action<string> onMissing) {
        MessageBox.Show(owner, string.Format(LocalizedResources.ParameterWarningText(), parameter.DisplayName), LocalizedResources.DialogCaption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        // The callback runs only after the modal warning is dismissed, so a caller can, for
        // example, focus the named parameter's control.
        onMissing(parameter.Name);
    }

    private static bool MatchesUnsetQueryParameter(ReportParameterInfoEx parameter) {
        return IsUnsetQueryParameter(parameter);
    }
}
