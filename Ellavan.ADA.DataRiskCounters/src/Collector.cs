/// <summary>
/// Base for risk collectors: pairs a label and report kind, fixed once in the constructor, with an
/// abstract Collect that returns a ContainerInfo.
/// </summary>
abstract class Collector
{
    readonly string label;
    readonly SensitiveDataReportType kind;

    public abstract ContainerInfo Collect();

    protected Collector(string name, SensitiveDataReportType riskCounter)
    {
        this.label = name;
        this.kind = riskCounter;
    }

    public string GetLabel()
    {
        return this.label;
    }

    public SensitiveDataReportType GetKind()
    {
        return this.kind;
    }
}
