namespace Ellavan.Common.StateInTimeUpload
{
    /// <summary>
    /// Indicates the membership type of a security principal.
    /// </summary>
    public enum MembershipType
    {
        /// <summary>
        /// Indicates both groups of which is a member and groups in which is a member by proxy.
        /// </summary> 
        All = 0,

        /// <summary>
        /// Indicates groups in which is a member by proxy.
        /// </summary>  
        Children = 1,

        /// <summary>
        /// Indicates a groups of which is a member.
        /// </summary>   
        Parents = 2,

        /// <summary>
        /// The name 011's BulkCopyManager gives an object's own (not by proxy) memberships when it
        /// removes the object: Parents.
        /// </summary>
        Direct = Parents
    };
}
