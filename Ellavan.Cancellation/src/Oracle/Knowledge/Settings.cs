/*
 * Six OracleAuditObject subclasses describe settings-related audits. Each one supplies a fixed
 * list of integer action codes cast from an enum. Each one also builds a new
 * ActivityRecordsBuilder from the base class's Instance, ContainerNameValue and isCluster values.
 * Each one hooks into an IOracleKnowledgeVisitor through double dispatch. The RMAN, Sysdba and
 * Sensitive classes override GetAuditType, while the others keep the inherited result.
 * SensitiveAuditObject passes itself to a visitor only when its stored audit type is Standard.
 */
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Enums;
using Ellavan.Cancellation.Oracle.Visitors;
using Ellavan.Common.DataPathResolver;
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle.Knowledge
{
    #region Settings
    /// <summary>
    /// Profiles audit with no GetAuditType override, so its audit type comes from
    /// OracleAuditObject.
    /// </summary>
    internal class ProfilesAuditObject : OracleAuditObject
    {        
        internal ProfilesAuditObject(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        /// <summary>
        /// A new list is built on every call, so a caller that changes the returned list does not
        /// affect later calls.
        /// </summary>
        internal override IEnumerable<int> GetActions()
        {
            return new List<int>
            {
                (int)ProfilesActions.ProfilesModified,
                (int)ProfilesActions.ProfilesCreated,
                (int)ProfilesActions.ProfilesRemoved
            };
        }

        /// <summary>
        /// Each call makes a new builder that gets the instance, container and cluster values held
        /// by the base class.
        /// </summary>
        internal override ActivityRecordsBuilder GetRecordsBuilder()
        {
            return new Profiles(Instance, ContainerNameValue, isCluster);
        }

        /// <summary>
        /// Calling Visit(this) from inside the subclass makes overload resolution pick the
        /// visitor's ProfilesAuditObject overload from the static type of this.
        /// </summary>
        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// RMAN audit with a single action code and a fixed audit type.
    /// </summary>
    internal class RMANAuditObject : OracleAuditObject
    {
        internal RMANAuditObject(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal override IEnumerable<int> GetActions()
        {
            return new List<int>
            {
                (int)RmanActions.RmanCreated
            };
        }

        /// <summary>
        /// Fixed value, unlike Profiles and Roles, which keep the base result.
        /// </summary>
        internal override AuditTypes GetAuditType()
        {
            return AuditTypes.RMAN;
        }

        internal override ActivityRecordsBuilder GetRecordsBuilder()
        {
            return new RMAN(Instance, ContainerNameValue, isCluster);
        }

        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Roles audit that covers four role action codes and inherits its audit type.
    /// </summary>
    internal class RolesAuditObject : OracleAuditObject
    {
        internal RolesAuditObject(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal override IEnumerable<int> GetActions()
        {
            return new List<int>
            {
                (int)RolesActions.RoleSet,
                (int)RolesActions.RoleAdded,
                (int)RolesActions.RoleDropped,
                (int)RolesActions.RoleModified
            };
        }

        internal override ActivityRecordsBuilder GetRecordsBuilder()
        {
            return new Roles(Instance, ContainerNameValue, isCluster);
        }

        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Sensitive-data audit whose audit type is chosen by the caller, so one class serves several
    /// audit types.
    /// </summary>
    internal class SensitiveAuditObject : OracleAuditObject
    {
        private readonly AuditTypes type;
        /// <summary>
        /// Stored for code that reads this object; the builder returned by GetRecordsBuilder does
        /// not receive it.
        /// </summary>
        internal readonly SensitiveDataObject SensitiveData;
        /// <summary>
        /// The first three arguments go to the base constructor in the order path, instance,
        /// isCluster.
        /// </summary>
        public SensitiveAuditObject(string path, string instance, bool isCluster, SensitiveDataObject sensData, AuditTypes type)
            : base(path, instance, isCluster)
        {
            SensitiveData = sensData;
            this.type = type;
        }

        /// <summary>
        /// The same six classification action codes are returned whatever type was passed in.
        /// </summary>
        internal override IEnumerable<int> GetActions()
        {
            return new List<int>
            {
                (int)ClassificationActions.AuditStarted ,
                (int)ClassificationActions.AuditFinished,
                (int)ClassificationActions.AuditSessionDuration,
                (int)ClassificationActions.SensitiveDataFound,
                (int)ClassificationActions.SensitiveDataRemoved,
                (int)ClassificationActions.ClassificationFailed
            };
        }

        /// <summary>
        /// Returns the value given to the constructor, with no fallback or check.
        /// </summary>
        internal override AuditTypes GetAuditType()
        {
            return type;
        }

        internal override ActivityRecordsBuilder GetRecordsBuilder()
        {
            return new SensitiveDataAudit(Instance, ContainerNameValue, isCluster);
        }

        /// <summary>
        /// Only Standard objects reach the visitor. For example, an object built with
        /// AuditTypes.Sysdba makes this call a no-op, and the visitor never sees it.
        /// </summary>
        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
        {
            if (type == AuditTypes.Standard)
            {
                visitor.Visit(this);
            }
        }
    }

    /// <summary>
    /// Sysdba audit with a single action code and a fixed audit type.
    /// </summary>
    internal class SysdbaAuditObject : OracleAuditObject
    {
        internal SysdbaAuditObject(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal override IEnumerable<int> GetActions()
        {
            return new List<int>
            {
                (int)SysdbaActions.ContetnsCreated
            };
        }

        internal override AuditTypes GetAuditType()
        {
            return AuditTypes.Sysdba;
        }

        internal override ActivityRecordsBuilder GetRecordsBuilder()
        {
            return new SysdbaAudit(Instance, ContainerNameValue, isCluster);
        }

        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// System settings audit that keeps a database name for its records builder.
    /// </summary>
    internal class SystemAuditObject : OracleAuditObject
    {
        private readonly string databaseName;

        /// <summary>
        /// Like SensitiveAuditObject, it forwards path, instance, isCluster to the base
        /// constructor, then stores dbname.
        /// </summary>
        public SystemAuditObject(string path, string instance, bool isCluster, string dbname)
            : base(path, instance, isCluster)
        {
            databaseName = dbname;
        }

        /// <summary>
        /// Sixteen system action codes, in a new list on each call.
        /// </summary>
        internal override IEnumerable<int> GetActions()
        {
            return new List<int>
            {
                (int)SystemActions.AuditingChanged,
                (int)SystemActions.AuditOptionModified,
                (int)SystemActions.ParametrModified,
                (int)SystemActions.ConfigModified,
                (int)SystemActions.MemberAdded,
                (int)SystemActions.MemberDropped,
                (int)SystemActions.InterformMessageSent,
                (int)SystemActions.ArchiverAdded,
                (int)SystemActions.ArchiverDropped,
                (int)SystemActions.ArchiverModified,
                (int)SystemActions.AuditPolicyCreated,
                (int)SystemActions.AuditPolicyModified,
                (int)SystemActions.AuditPolicyDropped,
                (int)SystemActions.DBActionConfig,
                (int)SystemActions.DBControlConfig,
                (int)SystemActions.DataBaseStarted                
            };
        }

        /// <summary>
        /// The only builder in this file that gets an extra argument, the stored database name.
        /// </summary>
        internal override ActivityRecordsBuilder GetRecordsBuilder()
        {
            return new SystemSettings(Instance, ContainerNameValue, isCluster, databaseName);
        }

        /// <summary>
        /// Dispatches to the visitor's SystemAuditObject overload without any condition.
        /// </summary>
        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
    #endregion
}
