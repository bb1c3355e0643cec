/*
 * Puts snapshot reading and property mapping behind one instance. ReadSnapshot passes the file
 * name, cancellation token and optional health callback straight to SnapshotReader. MapProperty
 * and ReportProperty both key a property as "Type:Name" and delegate to a single
 * CRVMObjectHandler, which is created on the first of those calls and then reused; ReadSnapshot
 * never creates it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Ellavan.Vma.Common;

namespace Ellavan.Vma.SitProcessing.Snapshot
{
    public class SitObjectHandler
    {
        private readonly Action<string> healthProvider;
        /// <summary>
        /// Lazy built from a factory uses its default thread-safe mode, so concurrent first calls
        /// still construct only one handler.
        /// </summary>
        private readonly Lazy<CRVMObjectHandler> objectHandler;

        /// <summary>
        /// Dictionary that contains a list of inexisting keywords (values) for certain object types (keys)
        /// that were omitted during snapshot load.
        /// </summary>
        internal readonly Dictionary<string, List<string>> omitSitList = new Dictionary<string, List<string>>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Dictionary that contains qualifiers for object types containing a key-value pair with value = false for a qualified string.
        /// </summary>
        private readonly Dictionary<string, bool> qualifiedValuesList = new Dictionary<string, bool>(System.StringComparer.OrdinalIgnoreCase);

        public SitObjectHandler(Action<string> healthProvider = null)
        {
            this.healthProvider = healthProvider;

            objectHandler = new Lazy<CRVMObjectHandler>(() => new CRVMObjectHandler(true, false, false, null));

            InitQualification();
        }

        private void InitQualification()
        {
        }

        public (string, Hashtable) ReadSnapshot(string snapshotFilename, CancellationToken cancellationToken)
        {
            return SnapshotReader.ReadSnapshot(snapshotFilename, cancellationToken, healthProvider);
        }

        /// <summary>
        /// Returns the mapped name, value and type. Example: a User object with property "expires"
        /// uses the path "User:expires" for the name and type lookups, and "User:expires:" followed
        /// by the raw value for the value lookup; the mapped value is then unescaped.
        /// </summary>
        public (string, string, string) MapProperty(Hashtable objectList, CRVMObject snapshotObject, CRVMProp property)
        {
            string propName;
            string propValue;
            string propType;

            var propPath = snapshotObject.Type + @":" + property.Name;
            propValue = Utils.UnescapeValue(objectHandler.Value.MapPropertyValueAndStripUnmapped(snapshotObject, propPath + @":" + property.Value, property.Value, objectList));
            var mappedPropName = objectHandler.Value.MapPropertyName(new[] { snapshotObject }, propPath);

            propName = mappedPropName ?? property.Name; // like propname=expires -> Account Expiration Date
            propType = objectHandler.Value.MapPropertyType(propPath);

            return (propName, propValue, propType);
        }

        public bool ReportProperty(CRVMObject snapshotObject, CRVMProp property)
        {
            // Uses the same "Type:Name" key as MapProperty, so both calls agree on which property
            // is meant.
            return objectHandler.Value.ReportProperty(snapshotObject.Type + @":" + property.Name, false);
        }
    }
}
