/*
 * When a report path has a navigation-link configuration, asks the user for parameter values in a
 * dialog. It lays those values over the server report's current parameters and refreshes the
 * viewer. Any failure while loading, asking or applying is shown in an error box and reported as
 * false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using EllaVan.SQLReportViewer;
using EllaVan.SQLReportViewer.Reports;
using EllaVan.SQLReportViewer.Subscription;
using sessioninterfaces;

internal static class NavigationLinkParameterHelper
{
    public static bool TryApplyLinkParameters(ReportViewer reportViewer, IWin32Window owner, string reportPath)
    {
        // Without a configuration nothing is shown and false tells the caller no link handling
        // took place.
        if (NavigationLinkHelper.HasNavigationConfig(reportPath))
        {
            return ApplyLinkParameters(reportViewer, owner, reportPath);
        }
        return false;
    }

    private static bool ApplyLinkParameters(ReportViewer reportViewer, IWin32Window owner, string reportPath)
    {
        try
        {
            NavigationLinkParametersConfiguration configuration = NavigationLinkHelper.LoadNavigationConfig(reportPath);
            if (AskParameterValues(owner, configuration))
            {
                List<ReportParameter> parameters = BuildParameters(configuration, reportViewer);
                SetParameters(reportViewer, parameters);
            }
            // True means the configuration was handled, even if the user cancelled the dialog and
            // the parameters stayed unchanged.
            return true;
        }
        catch (Exception ex)
        {
            ErrorHandlerHelper.ErrorBox(LocalizedResources.LocalizedString75(), ex, owner);
        }
        return false;
    }

    private static bool AskParameterValues(IWin32Window owner, NavigationLinkParametersConfiguration configuration)
    {
        NavigationLinkParametersForm form = new NavigationLinkParametersForm(configuration);
        return form.ShowDialog(owner) == DialogResult.OK;
    }

    private static void SetParameters(ReportViewer reportViewer, List<ReportParameter> parameters)
    {
        reportViewer.ServerReport.SetParameters(parameters);
        reportViewer.RefreshReport();
    }

    /// <summary>
    /// Starts from the report's current parameters, so parameters not named in the configuration
    /// keep their values. Configuration entries with no matching report parameter are ignored.
    /// </summary>
    private static List<ReportParameter> BuildParameters(NavigationLinkParametersConfiguration configuration, ReportViewer reportViewer)
    {
        ReportParametersSet parametersSet = new ReportParametersSet(reportViewer.ServerReport.GetParameters());
        List<ReportParameter> parameters = parametersSet.ToReportParameterList();
        foreach (NavigationLinkParameter linkParameter in configuration.NavigationLinkParameters)
        {
            ReportParameter parameter = FindParameter(parameters, linkParameter);
            if (parameter != null)
            {
                SetParameterValue(parameter, linkParameter);
            }
        }
        return parameters;
    }

    private static void SetParameterValue(ReportParameter parameter, NavigationLinkParameter linkParameter)
    {
        // Only the first value is replaced. A parameter with an empty Values list gets the value added.
        if (parameter.Values.Count == 0)
        {
            parameter.Values.Add(linkParameter.Value);
        }
        else
        {
            parameter.Values[0] = linkParameter.Value;
        }
    }

    /// <summary>
    /// Names are compared case-insensitively with the current culture, and the first match in list
    /// order wins.
    /// </summary>
    private static ReportParameter FindParameter(List<ReportParameter> parameters, NavigationLinkParameter linkParameter)
    {
        foreach (ReportParameter parameter in parameters)
        {
            if (parameter.Name.Equals(linkParameter.Name, StringComparison.CurrentCultureIgnoreCase))
            {
                return parameter;
            }
        }
        return null;
    }
}
