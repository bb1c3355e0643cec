namespace Ellavan.ADA.Common.NodeHelpers
{
    /// <summary>
    /// Written from its caller (SubjectToNodeConverter): the node types and attribute names of the
    /// subject and network nodes of a change; each name is its constant's name.
    /// </summary>
    public static class ADAAttribute
    {
        public const string MAC = "MAC";
        public const string MembershipAccountId = "MembershipAccountId";
        public const string NetworkInfo = "NetworkInfo";
        public const string OriginatingServer = "OriginatingServer";
        public const string SubjectInfo = "SubjectInfo";
        public const string SubjectInitiator = "SubjectInitiator";
        public const string Workstation = "Workstation";
    }
}
