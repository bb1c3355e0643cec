/*
 * Maps a DataClassificationObject to the monitoring plan item that covers its PageUrl, delegating
 * the path tests to a MonitoringPlanItemComparer.
 */
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Compares <see cref="MonitoringPlanItem"/> with <see cref="DataClassificationObject"/>
/// </summary>
internal sealed class PlanItemsMappingComparer : Ellavan.DataClassification.Core.MonitoringPlanItemsMappingEqualityComparer
{
    /// <summary>
    /// The base class gets its own comparer instance, while the overrides below use the separate
    /// m_MonitoringPlanItemComparer field.
    /// </summary>
    public PlanItemsMappingComparer() : base(new MonitoringPlanItemComparer())
    {
    }

    protected override MonitoringPlanItem InternalMonitoringPlanItem(DataClassificationObject m, IEnumerable<MonitoringPlanItem> v)
    {
        // An exact match wins over a containing one; when neither kind matches, the result is
        // null.
        return v.FirstOrDefault(p => Equals(p, m)) ?? v.FirstOrDefault(p => Contains(p, m));
    }

    protected override bool InternalHasSupportedSource(DataClassificationObject m, MonitoringPlanItem plan)
    {
        return m_MonitoringPlanItemComparer.MatchesPath(plan, m.PageUrl);
    }

    /// <summary>
    /// Being more specific, this overload is chosen over the static object.Equals(object, object)
    /// inside InternalMonitoringPlanItem.
    /// </summary>
    private bool Equals(MonitoringPlanItem p, DataClassificationObject m)
    {
        return m_MonitoringPlanItemComparer.Equals(p, m.PageUrl);
    }

    private bool Contains(MonitoringPlanItem p, DataClassificationObject m)
    {
        return m_MonitoringPlanItemComparer.Contains(p, m.PageUrl);
    }

    private readonly MonitoringPlanItemComparer m_MonitoringPlanItemComparer = new MonitoringPlanItemComparer();
}
