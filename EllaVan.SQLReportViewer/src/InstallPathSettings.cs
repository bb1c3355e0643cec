/*
 * Holds install locations for reports: a server path, a folder per report type and a shared
 * folder. The constructor builds every local path from the change reporter install path followed
 * by two localized resource strings. The getters and setters expose the fields directly, and the
 * dictionary is handed out by reference, so callers who change it change these settings.
 */
using System;
using System.Collections.Generic;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SQLReportViewer;

internal sealed class InstallPathSettings
{
    /// <summary>
    /// Starts empty, and only SetServerPath gives it a value.
    /// </summary>
    private string _ServerPath = string.Empty;
    private Dictionary<ReportType, string> _PathsByReportType = new Dictionary<ReportType, string>();
    private string _SharedPath = string.Empty;

    public InstallPathSettings()
    {
        // Every ReportType value gets an entry, so a lookup by any enum member finds a path until
        // SetPathsByReportType replaces the map. Snapshot gets its own subfolder resource, and all
        // other types share one.
        foreach (ReportType type in Enum.GetValues(typeof(ReportType)))
        {
            if (type != ReportType.Snapshot)
            {
                _PathsByReportType.Add(type, ConfigurationSettings.GetChangeReporterInstallPath() + LocalizedResources.LocalizedString11() + LocalizedResources.LocalizedString58());
            }
            else
            {
                _PathsByReportType.Add(type, ConfigurationSettings.GetChangeReporterInstallPath() + LocalizedResources.LocalizedString11() + LocalizedResources.LocalizedString66());
            }
        }
        _SharedPath = ConfigurationSettings.GetChangeReporterInstallPath() + LocalizedResources.LocalizedString11() + LocalizedResources.LocalizedString59();
    }

    public string GetServerPath()
    {
        return _ServerPath;
    }

    public void SetServerPath(string path)
    {
        _ServerPath = path;
    }

    public Dictionary<ReportType, string> GetPathsByReportType()
    {
        return _PathsByReportType;
    }

    public void SetPathsByReportType(Dictionary<ReportType, string> paths)
    {
        _PathsByReportType = paths;
    }

    public string GetSharedPath()
    {
        return _SharedPath;
    }

    public void SetSharedPath(string path)
    {
        _SharedPath = path;
    }
}
