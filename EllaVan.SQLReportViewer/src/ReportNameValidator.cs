/*
 * Checks a proposed report name against the folder it will go in, rejecting empty names and names
 * already present.
 */
using EllaVan.SQLReportViewer;

using sessioninterfaces;

internal sealed class ReportNameValidator : IValidator<string>
{
    private ReportFolder _ReportFolder;

    public ReportNameValidator(ReportFolder reportFolder)
    {
        _ReportFolder = reportFolder;
    }

    public bool Validate(string value, out string message)
    {
        bool isValid = true;
        message = string.Empty;

        if (string.IsNullOrEmpty(value))
        {
            isValid = false;
            message = string.Format(LocalizedResources.LocalizedString51(), StringDecoder.LookupString(-310032954));
        }

        // Both checks always run. When the name already exists, this message replaces the
        // empty-name one, so the returned message comes from the last failed check.
        if (_ReportFolder.ReportExists(value))
        {
            isValid = false;
            message = string.Format(LocalizedResources.LocalizedString38(), StringDecoder.LookupString(-310033357));
        }

        return isValid;
    }
}
