/*
 * Defines two small building blocks for change and membership data. ChangeDetailsComparer orders
 * ADChangeDetails entries by property name, through both the generic and the non-generic comparer
 * interfaces. UserMembershipRecord holds one user's group memberships as of a collection time,
 * exposing read-only properties that are filled only through separate Set methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Ellavan.ADA.Common;

/// <summary>
/// Compares change details by property name.
/// </summary>
internal sealed class ChangeDetailsComparer : System.Collections.IComparer, IComparer<ADChangeDetails>
{
    public int Compare(ADChangeDetails x, ADChangeDetails y)
    {
        // Ordering is the string CompareTo result on strPropName, so entries whose property names
        // compare equal return 0 and keep no defined relative order in a sort.
        return x.strPropName.CompareTo(y.strPropName);
    }

    /// <summary>
    /// Lets non-generic sorts such as ArrayList.Sort use the same ordering; each argument is cast
    /// directly, so anything that is not an ADChangeDetails raises InvalidCastException.
    /// </summary>
    public int Compare(Object x, Object y)
    {
        return Compare((ADChangeDetails)x, (ADChangeDetails)y);
    }
}


/// <summary>
/// Represents a user's group memberships at a collection time.
/// </summary>
/// <remarks></remarks>
sealed class UserMembershipRecord : MembershipTracker.Interfaces.Data.IUserMembership, IDisposable
{
    System.DateTime m_CollectionTime;
    /// <summary>
    /// The value is only ever set through SetCollectionTime, so callers that build a record must
    /// call it before reading this property.
    /// </summary>
    public System.DateTime CollectionTime 
    {
        get { return m_CollectionTime; }
    }
    public void SetCollectionTime(DateTime value) { m_CollectionTime = value; }

    IList<MembershipTracker.Interfaces.Data.IGroupMembership> m_Groups;
    public IList<MembershipTracker.Interfaces.Data.IGroupMembership> Groups 
    {
        get { return m_Groups; }
    }
    public void SetGroups(IList<MembershipTracker.Interfaces.Data.IGroupMembership> value) { m_Groups = value; }

    MembershipTracker.Interfaces.Data.IUser2 m_User;
    public MembershipTracker.Interfaces.Data.IUser2 User 
    {
        get { return m_User; }
    }
    public void SetUser(MembershipTracker.Interfaces.Data.IUser2 value) { m_User = value; }

    System.Guid m_UserMembershipGuid;
    public System.Guid UserMembershipGuid 
    {
        get { return m_UserMembershipGuid; }
    }
    public void SetUserMembershipGuid(Guid value) { m_UserMembershipGuid = value; }

    #region IDisposable Members

    public void Dispose()
    {
    }

    #endregion
}
