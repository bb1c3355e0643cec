/*
 * Turns raw directory change elements into group policy object changes by passing each element
 * through every registered converter and collecting all their results in one flat list. The
 * converters are built once in the constructor, so the domain or server name given there stays
 * fixed for the life of the instance. Results are ordered by input element first and by converter
 * order second.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.GroupPolicy.PolicyConverters;
using Ellavan.Common.Services;

namespace Ellavan.ADA.GroupPolicy
{
    public class GroupPolicyChangedObjectsConverter
    {
        private readonly string domainOrServerName;
        private readonly List<IPolicyConverter> converterCollection = new List<IPolicyConverter>();

        public GroupPolicyChangedObjectsConverter( string domainOrServerName )
        {
            this.domainOrServerName = domainOrServerName;

            this.FillConverterCollection();
        }

        private void FillConverterCollection()
        {
            this.converterCollection.Add( new AddedPolicyConverter() );
            this.converterCollection.Add( new RemovedPolicyConverter() );
            // Only the modified converter receives the domain or server name.
            this.converterCollection.Add( new ModifiedPolicyConverter(this.domainOrServerName) );
        }

        public IList<GroupPolicyObjectChange> Convert( IEnumerable<ADChangeElem> activeDirectoryChanges )
        {
            List<GroupPolicyObjectChange> groupPolicyObjectChanges = new List<GroupPolicyObjectChange>();

            Trace.TraceInformation(@"Start of GPO processing.");

            foreach ( ADChangeElem activeDirectoryChange in activeDirectoryChanges )
            {
                // Every converter sees every element, and all of their results are kept, including
                // several results for the same element.
                foreach ( IPolicyConverter converter in this.converterCollection )
                {
                    groupPolicyObjectChanges.AddRange( converter.Convert( activeDirectoryChange ) );
                }
            }

            Trace.TraceInformation(@"End of GPO processing.");
            TraceHelper.TraceVerbose(@"Detected changes:");
            // This guard stops ToString from being called on every change when verbose tracing is
            // off.
            if ( TraceHelper.TraceLevel >= Ellavan.Common.Services.RichTraceLevel.Verbose )
            {
                foreach( GroupPolicyObjectChange change in groupPolicyObjectChanges )
                {
                    TraceHelper.TraceVerbose( change.ToString() );
                }
            }

            return groupPolicyObjectChanges;
        }
    }
}
