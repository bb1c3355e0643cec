/*
 * Keeps the data collection status of one named subsystem in the configuration server, under the
 * status node for a data source within an audit system. The subsystem node is found through
 * StatusNodeLocator and cached in a field, so later reads and writes reuse it. Writers create the
 * node when it is absent, while readers only look it up. Status is kept as string attributes: the
 * state as an enum name, the time as ISO 8601 text, an optional description, and per-scope states
 * in child nodes named by GUID. Each Try read returns false with a default out value when the
 * node, or an attribute it needs, is missing or cannot be parsed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Time;

namespace Ellavan.AuditCoreHelpers.DataCollectionStatus
{
    //-------------------------------------------------------------------------------
    public class SubsystemCollectionStatusManager : ISubsystemCollectionStatusWriter, ISubsystemCollectionStatusReader
    {
        //-------------------------------------------------------------------------------
        private readonly IConfigServer configServer;
        /// <summary>
        /// The managed object GUID from the constructor is kept here and passed to the locator as
        /// the data source.
        /// </summary>
        private readonly Guid dataSourceGuid;
        private readonly Guid auditSystemGuid;
        private readonly string subsystemName;
        /// <summary>
        /// Cache of the subsystem node; it stays null until a lookup or creation succeeds, and from
        /// then on it is reused without going back to the configuration server.
        /// </summary>
        private IACNode subsystemNode;

        //-------------------------------------------------------------------------------
        public SubsystemCollectionStatusManager( Guid managedObjectGuid, Guid auditSystemGuid, string subsystemName, IConfigServer configServer )
        {
            this.dataSourceGuid = managedObjectGuid;
            this.auditSystemGuid = auditSystemGuid;
            this.subsystemName = subsystemName;
            this.configServer = configServer;
        }

        //-------------------------------------------------------------------------------
        public SubsystemCollectionStatusManager( Guid managedObjectGuid, Guid auditSystemGuid, string subsystemName )
            : this( managedObjectGuid, auditSystemGuid, subsystemName, ConfigServerFactory.GetInstance() )
        {
        }

        //-------------------------------------------------------------------------------
        public IACNode GetOrCreateSubsystemNode()
        {
            // Only a call made while the cache is empty touches the configuration server; after
            // that the cached node is returned as it is.
            if ( subsystemNode == null )
            {
                //  load info about this management 
                var coverageNodeProvider = new StatusNodeLocator( auditSystemGuid, dataSourceGuid, configServer );
                // The subsystem is looked up by name among the direct children of the status node
                // returned by the locator.
                IACNode coverageNode = coverageNodeProvider.GetOrCreateStatusNode();
                coverageNode.ChildrenDict.TryGetValue( subsystemName, out subsystemNode );
                if ( subsystemNode == null )
                {
                    // The new child is stored through its parent, so it exists in the server
                    // before SetState stores attributes on it with DefaultWithChildren.
                    subsystemNode = coverageNode.AddChild( subsystemName );
                    configServer.Store( coverageNode, EnumStoreMode.Default );
                }
            }
            return subsystemNode;
        }

        //-------------------------------------------------------------------------------
        public bool TryGetSubsystemNode( out IACNode node )
        {
            // Cleared first, so every false return leaves node null.
            node = null;
            if ( this.subsystemNode == null )
            {
                //  no local node, get node from DB
                var coverageNodeProvider = new StatusNodeLocator( auditSystemGuid, dataSourceGuid, configServer );
                IACNode coverageNode;
                // Unlike GetOrCreateSubsystemNode, a missing status node or subsystem child is
                // reported as false, and nothing is created or stored.
                if ( !coverageNodeProvider.TryGetStatusNode( out coverageNode ) )
                    return false;

                // TryGetValue writes straight into the cache field; on a miss the field stays
                // null, so the next call asks the server again.
                coverageNode.ChildrenDict.TryGetValue( subsystemName, out subsystemNode );
                if ( subsystemNode == null )
                    return false;
            }

            node = subsystemNode;
            return true;
        }

        //-------------------------------------------------------------------------------
        public void SetStateOfCurrentTime(ManagedObjectsDataCollectionState state, string description = null, Dictionary<Guid, DataCollectionResult> scopeStatuses=null )
        {
            // Local time from DateTime.Now is what gets written; readers get back whatever
            // DateTimeFunctions parses from that text.
            SetState( state, DateTime.Now, description, scopeStatuses );
        }

        //-------------------------------------------------------------------------------
        private void SetState( ManagedObjectsDataCollectionState state, DateTime date, string description, Dictionary<Guid, DataCollectionResult> scopeStatuses )
        {
            IACNode subsystemNode = GetOrCreateSubsystemNode();
           
            // State and time are set on every call, but description and scope statuses only when
            // they are given, so passing null keeps the values from an earlier call.
            WriteSubsystemState( subsystemNode, state );
            WriteSubsystemDateTime( subsystemNode, date );
            if ( description != null )
                WriteSubsystemDescription( subsystemNode, description );

            if( scopeStatuses != null )
                WriteScopesResults( subsystemNode, scopeStatuses );

            // A single store call saves the attributes together with any scope child nodes.
            configServer.Store( subsystemNode, EnumStoreMode.DefaultWithChildren );
        }

        //-------------------------------------------------------------------------------
        public bool TryReadDataCollectionResult( out DataCollectionResult result )
        {
            //  set default result (if errors occured or return w/o reading)
            result = null;

            //  load subsystem node
            IACNode subsystemNode;
            // Every read goes through TryGetSubsystemNode, so reading never creates or stores
            // nodes.
            if ( !TryGetSubsystemNode( out subsystemNode ) )
                return false;

            //  read state
            ManagedObjectsDataCollectionState state;
            if ( !GetSubsystemState( subsystemNode, out state ) )
                return false;

            //  read time
            DateTime dateTime;
            if ( !GetSubsystemDateTime( subsystemNode, out dateTime ) )
                return false;

            //  read description
            string description;
            // A missing description does not count as a failure here: the result carries
            // String.Empty, while TryReadDescription returns false in the same case.
            if ( !GetSubsystemDescription( subsystemNode, out description ) )
                description = String.Empty;

            result= new DataCollectionResult( state, dateTime, description );
            return true;
        }

        //-------------------------------------------------------------------------------
        public bool TryReadState( out ManagedObjectsDataCollectionState state )
        {
            // Failed is the out value on any false return, so callers must check the return value
            // before trusting the state.
            state = ManagedObjectsDataCollectionState.Failed;

            //  load subsystem node
            IACNode subsystemNode;
            if ( !TryGetSubsystemNode( out subsystemNode ) )
                return false;

            if ( !GetSubsystemState( subsystemNode, out state ) )
                return false;

            return true;

        }

        //-------------------------------------------------------------------------------
        public bool TryReadDescription( out string description )
        {
            description = null;

            //  load subsystem node
            IACNode subsystemNode;
            if ( !TryGetSubsystemNode( out subsystemNode ) )
                return false;

            if ( !GetSubsystemDescription( subsystemNode, out description ) )
                return false;

            return true;
        }

        //-------------------------------------------------------------------------------
        public bool TryReadDateTime( out DateTime statusDateTime )
        {
            // DateTime.MinValue is the out value whenever no usable time was read.
            statusDateTime = DateTime.MinValue;

            //  load subsystem node
            IACNode subsystemNode;
            if ( !TryGetSubsystemNode( out subsystemNode ) )
                return false;

            if ( !GetSubsystemDateTime( subsystemNode, out statusDateTime ) )
                return false;

            return true;
        }

        //-------------------------------------------------------------------------------
        static bool GetSubsystemDescription( IACNode subsystemNode, out string description )
        {
            //  read description
            IACNodeAttribute descriptionAttr = subsystemNode.CheckAttribute( DataCollectionStatusNames.SubsystemDescriptionAttribute );
            // An attribute that exists but holds an empty string still counts as found, unlike the
            // state and time readers, which reject empty text.
            if ( descriptionAttr == null )
            {
                description = null;
                return false;
            }

            description = descriptionAttr.GetString();

            return true;
        }

        //-------------------------------------------------------------------------------
        static bool GetSubsystemDateTime( IACNode subsystemNode, out DateTime statusDateTime )
        {
            //  set default result (for errors or no data)
            statusDateTime = DateTime.MinValue;

            //  read date
            IACNodeAttribute statusDateTimeAttr = subsystemNode.CheckAttribute( DataCollectionStatusNames.SubsystemStatusDateTimeAttribute );
            if ( statusDateTimeAttr == null )
                return false;

            string str = statusDateTimeAttr.GetString();
            if ( String.IsNullOrEmpty( str ) )
                return false;

            // Text that cannot be parsed is traced as an error and reported as false, the same as
            // a missing attribute.
            if ( !DateTimeFunctions.TryParceIso8601String( str, out statusDateTime ) )
            {
                Trace.TraceError( "Failed convert string to DateTime. String \"" + str + "\" has incorrect format" );
                return false;
            }

            return true;
        }

        //-------------------------------------------------------------------------------
        static bool GetSubsystemState( IACNode subsystemNode, out ManagedObjectsDataCollectionState state )
        {
            //  set default result (for errors or no data)
            bool readResult= false;
            state= ManagedObjectsDataCollectionState.Failed;

            IACNodeAttribute stateAttr = subsystemNode.CheckAttribute( DataCollectionStatusNames.SubsystemStateAttribute );
            if ( stateAttr == null )
                return false;

            var str = stateAttr.GetString();
            if ( String.IsNullOrEmpty( str ) )
                return false;

            try
            {
                // The text is trimmed and case is ignored, so " completed " gives Completed;
                // Enum.Parse also accepts numeric text, so "1" gives Completed as well.
                state= (ManagedObjectsDataCollectionState)Enum.Parse( typeof( ManagedObjectsDataCollectionState ), str.Trim(), true );
                readResult= true;
            }
            catch (Exception ex)
            {
                // Any parse exception becomes a warning and a false result, and the state stays
                // Failed because the assignment never ran.
                Trace.TraceWarning( "Failed convert string to EnumSubsystemDataCollectionState. String \"{0}\" has incorrect format (exception: {1})"
                    , str, ex );
                readResult= false;
            }

            return readResult;
        }

        //-------------------------------------------------------------------------------
        void WriteSubsystemDateTime( IACNode subsystemNode, DateTime date )
        {
            // Stored as ISO 8601 text so that GetSubsystemDateTime can parse it back.
            var str = DateTimeFunctions.DateTimeToIso8601String( date );
            Trace.TraceInformation( "Setting DC time = '{0}' for '{1}'", str, subsystemName );
            subsystemNode.SetAttribute( DataCollectionStatusNames.SubsystemStatusDateTimeAttribute, str );
        }

        //-------------------------------------------------------------------------------
        void WriteSubsystemState( IACNode subsystemNode, ManagedObjectsDataCollectionState state )
        {
            Trace.TraceInformation( "Setting DC state = '{0}' for '{1}'", state.ToString(), subsystemName );
            // The enum name is written, and GetSubsystemState parses it back without regard to
            // case.
            subsystemNode.SetAttribute( DataCollectionStatusNames.SubsystemStateAttribute, state.ToString() );
        }

        //-------------------------------------------------------------------------------
        void WriteSubsystemDescription( IACNode subsystemNode, string description )
        {
            Trace.TraceInformation( "Setting DC description = '{0}' for '{1}'", description, subsystemName );
            subsystemNode.SetAttribute( DataCollectionStatusNames.SubsystemDescriptionAttribute, description );
        }

        //-------------------------------------------------------------------------------
        void WriteScopesResults( IACNode subsystemNode, Dictionary<Guid, DataCollectionResult> scopeStatuses )
        {
            //  create status items node
            IACNode itemStatusesNode = subsystemNode.GetOrCreateChild( DataCollectionStatusNames.ItemStatusesNode );

            // For an empty map the item statuses node is removed and replaced by a fresh empty
            // one, which clears every scope state. The local variable then points at the removed
            // node, but the loop below has nothing to do.
            if ( !scopeStatuses.Any() )
            {
                //  clear status list node for possibily no scopes case
                subsystemNode.RemoveChild( itemStatusesNode );
                subsystemNode.AddChild( DataCollectionStatusNames.ItemStatusesNode );
            }

            //  fill child nodes for each status item... 
            foreach ( var scope in scopeStatuses )
            {
                // Each scope gets a child named by its GUID in "B" format, with braces around the
                // hyphenated digits. Only the State of each result is written; its time and
                // description are not stored per scope.
                Trace.TraceInformation( "Setting DC item '{0}'state = '{1}'", scope.Key, scope.Value.State );

                //  ... crete child node for current status item ...
                var scopeNode= itemStatusesNode.GetOrCreateChild( scope.Key.ToString( "B" ) );

                //  ...write status value to the node: State attribute 
                scopeNode.SetAttribute( DataCollectionStatusNames.SubsystemStateAttribute, scope.Value.State.ToString() 
                );
            }
        }
        //-------------------------------------------------------------------------------
    }
}
