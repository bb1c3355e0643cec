using Ellavan.DataClassification.Core;

/// <summary>
/// Maps objects to computer scope items (a server name): an object belongs to the item of its
/// server.
/// </summary>
internal sealed class ComputerEqualityComparer : MonitoringPlanItemsMappingEqualityComparer
{
    public ComputerEqualityComparer() : base(new PlanItemPathComparer())
    {
    }
}
