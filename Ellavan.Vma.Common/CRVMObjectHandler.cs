// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176, 163): maps
// the properties of snapshot objects for reporting. 176 only hands it on with its session.
// The product's mapping tables (property names, types and value maps per object type) are not in the
// tree, so no name, type or value is mapped: every property is reported under its own name and
// value.
using System.Collections;

namespace Ellavan.Vma.Common
{
    public class CRVMObjectHandler
    {
        public CRVMObjectHandler()
        {
        }

        /// <summary>
        /// The flags and the mapping source (null: none) are kept as given; with no mapping tables
        /// they change nothing.
        /// </summary>
        public CRVMObjectHandler(bool forSit, bool forChanges, bool forSummaries, string mappingPath)
        {
            ForSit = forSit;
            ForChanges = forChanges;
            ForSummaries = forSummaries;
            MappingPath = mappingPath;
        }

        public bool ForSit { get; }
        public bool ForChanges { get; }
        public bool ForSummaries { get; }
        public string MappingPath { get; }

        /// <summary>The value to report for "Type:Name:Value"; unmapped, it is the value itself.</summary>
        public string MapPropertyValueAndStripUnmapped(CRVMObject snapshotObject, string valuePath, string value, Hashtable objectList)
        {
            return value;
        }

        /// <summary>The display name of "Type:Name"; null when it has none.</summary>
        public string MapPropertyName(CRVMObject[] snapshotObjects, string propertyPath)
        {
            return null;
        }

        /// <summary>The type of "Type:Name"; null when it has none.</summary>
        public string MapPropertyType(string propertyPath)
        {
            return null;
        }

        /// <summary>Whether "Type:Name" is reported; with no exclusion list every property is.</summary>
        public bool ReportProperty(string propertyPath, bool forChanges)
        {
            return true;
        }
    }
}
