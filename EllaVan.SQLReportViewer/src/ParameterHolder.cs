/*
 * Pairs a report parameter with a visibility flag using plain getters and setters. The flag starts
 * false, and nothing is validated.
 */
using EllaVan.SQLReportViewer.Subscription;


internal sealed class ParameterHolder {
    
    private ReportParameterInfoEx parameter;
    
    private bool visible;

    public ReportParameterInfoEx GetParameter() {
        return parameter;
    }

    public void SetParameter(ReportParameterInfoEx value) {
        parameter = value;
    }

    public bool GetVisible() {
        return visible;
    }

    public void SetVisible(bool value) {
        visible = value;
    }
}
