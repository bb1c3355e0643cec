/*
 * Reads each row of the availability group enumeration command into an AvailabilityGroup. The
 * group's name comes from the GroupName column, and its path joins a fixed resource segment with
 * that name. The command comes from the database context, and the consumer that receives the
 * objects comes from the writer.
 */
using System.Data;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.LogUtils;
using Ellavan.SQLA.Library;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using Ellavan.SQLA.Sit.Snapshot.Writer;

internal sealed class AvailabilityGroupCollector : CollectorBase<AvailabilityGroup>, ServerCollector, IDbLoadable
{
    // The column names of the availability group command, lost with the rest of the class.
    private static class MemberNames
    {
        internal static class ColNames
        {
            internal const string GroupName = "GroupName";
        }
    }

    public override SitObjectType ObjectKind
    {
        get { return SitObjectType.AvailabilityGroup; }
    }

    protected override IDbCommand CreateCommand()
    {
        return Database.GetAvailabilityGroupEnumerationCommand();
    }

    protected override IDisposableConsumer<AvailabilityGroup> CreateConsumer()
    {
        return Writer.GetAvailabilityGroupsConsumer();
    }

    protected override AvailabilityGroup ReadObject(IDataReader row)
    {
        var ag = new AvailabilityGroup();
        // Fills the group from the current row, keyed by the GroupName column constant.
        SecurityLoader.LoadServerObject(ag, MemberNames.ColNames.GroupName, row);
        // This must run after the load above, because the path is built from ag.Name. For example,
        // a group named X gets the path made by joining the availability groups resource segment
        // with X.
        ag.Path = SecurityLoader.JoinParts(new string[] { NwResource.SerhForestObjType_AvailabilityGroups, ag.Name });
        return ag;
    }
}
