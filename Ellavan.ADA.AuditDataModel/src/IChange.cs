namespace Ellavan.ADA.AuditDataModel
{
    using System;
    using System.Collections.Generic;
    using Ellavan.Common.Services;

    /// <summary>
    /// Types of change for an object in a shadow that are interesting for the outside world.
    /// </summary>
    public enum ChangeType
    {
        /// <summary>
        /// The numeric values are explicit where there are gaps: ctRename and ctMove take 9 and 10,
        /// then the list jumps to 12 and 101, so stored values must not be renumbered.
        /// </summary>
        ctNone = 0,

        ctAdd,

        ctRemove,

        ctModify,

        ctAddFailed,

        ctRemoveFailed,

        ctModifyFailed,

        ctRead,

        ctReadFailed,

        /// <summary>
        /// "ctRename" is used when the name of the RDN part of the Distinguished Name is changed.
        /// </summary>
        ctRename,

        /// <summary>
        /// "ctMove" is used when a group is moved to a different OU or a user is moved to a different OU.
        /// </summary>
        ctMove,

        /// <summary>
        /// 11 is skipped; ctMoveFailed follows as 13.
        /// </summary>
        ctRenameFailed = 12,

        ctMoveFailed,

        /// <summary>
        /// ctAddedAndRemoved and ctModifiedAndRevertedBack follow as 102 and 103.
        /// </summary>
        ctControlAccess = 101,

        /// <summary>
        /// used when the object is constructed artificially to contain
        /// 2 change detail items, where one adds an attribute and the
        /// other 1 deletes it with identical values.
        /// Used e.g for cancellation
        /// </summary>
        ctAddedAndRemoved,

        /// <summary>
        /// used when the object is constructed artificially to contain
        /// 2 change detail items, where one modifies an attribute and the
        /// other modifies -- back -- the same attribute to its original
        /// value.
        /// Used e.g for cancellation
        /// </summary>
        ctModifiedAndRevertedBack,

        /// <summary>
        /// The names other versions' callers give an added object (011's snapshot, event-log, AAL
        /// and DirSync parsers, 017): the same value as ctAdd. DRAdd marks a group that appeared
        /// (011 gives it the groupType detail on the new side, as for an add); NewCreated is the
        /// created case of 011's attribute scope query.
        /// </summary>
        Add = ctAdd,
        Added = ctAdd,
        ADDED = ctAdd,
        added = ctAdd,
        add = ctAdd,
        ChangeTypeAdd = ctAdd,
        Create = ctAdd,
        Created = ctAdd,
        NewCreated = ctAdd,
        DRAdd = ctAdd,

        /// <summary>
        /// The names other versions' callers give a removed object: the same value as ctRemove.
        /// Del marks a deleted group (011 puts its groupType detail on the old side).
        /// </summary>
        Remove = ctRemove,
        Removed = ctRemove,
        REMOVED = ctRemove,
        removed = ctRemove,
        Delete = ctRemove,
        Deleted = ctRemove,
        delete = ctRemove,
        Del = ctRemove,

        /// <summary>
        /// The names other versions' callers give a modified object: the same value as ctModify.
        /// 011's ChangeBuilder.CompareModified sets "validation" on the record of changed
        /// properties, and its attribute view splits only those records, so it is a modification.
        /// </summary>
        Modify = ctModify,
        Modified = ctModify,
        MODIFIED = ctModify,
        modify = ctModify,
        Update = ctModify,
        validation = ctModify,
        AD_CHANGE_MODIFIED = ctModify,

        /// <summary>
        /// A moved object (011's AlertDump and ExcessChangesRemover) and a renamed one (011's
        /// DirSync parser calls a deleted-marked entry that carries the new name ModifyWithRename).
        /// </summary>
        Moved = ctMove,
        Rename = ctRename,
        ModifyWithRename = ctRename,

        /// <summary>
        /// No change type yet: 011's event parsers start every entry at None/UNKNOWN and drop
        /// those still at it; NotDefined is the DirSync parser's start value.
        /// </summary>
        None = ctNone,
        NotDefined = ctNone,
        UNKNOWN = ctNone,

        /// <summary>
        /// Kinds with no counterpart above, new values after ctModifiedAndRevertedBack (011's
        /// callers only set and compare them): an undeleted (reanimated) object from 011's event
        /// parser, an object-modified element whose time ProcessChangesMethods keeps, and the
        /// logon/logoff and computer-status records that 011's duplicate filter compares by time.
        /// </summary>
        Undelete = 104,
        ctOMODIFIED,
        AD_CHANGE_LOGONLOGOFF,
        AD_CHANGE_COMPUTERSTATUS,

        /// <summary>
        /// 015's AuditChangeCollector: a synthetic change whose monitored attribute got its first
        /// value (CreatedAttribute) or lost its last one (DeletedAttribute), new values after
        /// AD_CHANGE_COMPUTERSTATUS; Unknown, the collector's start value, is no change type yet.
        /// </summary>
        CreatedAttribute,
        DeletedAttribute,
        Unknown = ctNone
    }


    /// <summary>
    /// Provides audit information about a change made to an Active Directory Object.
    /// </summary>
    public interface IChange : ICloneable<IChange>
    {
        /// <summary>
        /// Type of change
        /// </summary>
        ChangeType What { get; set; }


        /// <summary>
        /// The object path of the object within Active Directory.
        /// </summary>
        string ObjectPath { get; set; }


        /// <summary>
        /// The object type of the object within Active Directory.
        /// </summary>
        string ObjectType { get; set; }


        /// <summary>
        /// The name of the object within Active Directory.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Subjects, ConstructedSubjects and the detail lists have only getters, so callers change
        /// their contents rather than replacing the lists.
        /// </summary>
        System.Collections.Generic.IList<Subject> Subjects { get; }

        System.Collections.Generic.IList<Subject> ConstructedSubjects { get; }

        System.Collections.Generic.List<ChangeDetail> ChangeDetails { get; }
        System.Collections.Generic.List<ChangeObjectProperty> ObjectProperties { get; }

        /// <summary>
        /// MembershipGuid and ObjectMembershipGuid are plain settable identifiers; the interface
        /// places no rule between them.
        /// </summary>
        System.Guid MembershipGuid { get; set; }


        System.Guid ObjectMembershipGuid { get; set; }


        /// <summary>
        /// ModificationTime is dependant on TheInitiator.ModificationTime if UserChangeTime
        /// does not exist, otherwise this is substituted with the latter.
        /// This since we are not able to determine who enabled the account without the
        /// missing list of persons who logged on to the different computers. If the user
        /// account was disabled and we are in fact looking at an enable change, the latter
        /// value will be used, accodding to the logic herein.
        /// </summary>
        System.DateTime ModificationTime { get; }


        /// <summary>
        /// folder/feature: some changes that are in different shadows that in fact relates to the same object may be given the same identity
        /// to make Tetraplon able to see this fact and act accodingly (by rolling this up to one object: the earliest in time / first added in the shadow in which it occoured).
        /// This is especially due to local groups where modifications instantly triggers changes to those groups which are in fact an aftermath
        /// of the initial change and therefore seems to be a change in itself.
        /// </summary>
        System.Guid DuplicateId { get; set; }


        /// <summary>
        /// aggregator output (ReportItem): Name of object
        /// </summary>
        string ItemName { get; set; }
    }
}
