/*
 * Builds two single-valued distinguished-name properties per object, one from the unescaped parent
 * distinguished name and one from its canonical-name form. For a change element it walks the
 * element's stored children breadth-first through nested containers and, for each object of the
 * first matched type, computes the path it gets below a given original path before creating those
 * properties. Parsed names are memoized in a per-instance cache keyed by the exact string, while
 * the storages supply child lists, types by object id and object ids by distinguished name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Services;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.Common.DBReporting.AdditionalProperties
{
    public class DistinguishedNamePropertyCreator
    {
        #region Fields
        private readonly IObjectPropertiesReadOnlyStorage<System.Guid> organizationalUnitChildrenStorage;
        private readonly IObjectPropertiesReadOnlyStorage<System.Guid> guidStorage;
        private readonly IObjectPropertiesReadOnlyStorage<string> distinguishedNameStorage;
        private readonly CommonEscaper escaper = CanonicalNameEscaperFactory.Create();
        /// <summary>
        /// Grows for the lifetime of the instance; entries are only added, never removed.
        /// </summary>
        private readonly IDictionary<string, DistinguishedNameInfo> distinguishedNameCache = new Dictionary<string, DistinguishedNameInfo>();
        private DnToCnNameTranslator dnToCnNameTranslator;
        #endregion

        #region Constructors
        public DistinguishedNamePropertyCreator(
            IObjectPropertiesReadOnlyStorage<Guid> organizationalUnitChildrenStorage,
            IObjectPropertiesReadOnlyStorage<Guid> guidStorage,
            IObjectPropertiesReadOnlyStorage<string> distinguishedNameStorage)
        {
            this.organizationalUnitChildrenStorage = organizationalUnitChildrenStorage;
            this.guidStorage = guidStorage;
            this.distinguishedNameStorage = distinguishedNameStorage;
        }
        #endregion

        #region Methods
        #region public
        /// <summary>
        /// The properties describe the parent of distinguishedNameStr, not the object itself.
        /// </summary>
        public IEnumerable<IPropertyValue> CreateUserDistinguishedName(
            string objectGuid,
            string distinguishedNameStr)
        {
            return CreateDistinguishedNameMetaData(objectGuid, distinguishedNameStr);
        }

        public IEnumerable<IPropertyValue> CreateOrganizationalUnitDistinguishedName(
            ADChangeElem adChangeElem,
            ADProp adProperty)
        {
            // A null change element yields an empty array rather than an exception.
            if (adChangeElem == null)
            {
                return new IPropertyValue[0];
            }

            var propertyValues = new List<IPropertyValue>();
            var childUsers = new Dictionary<string, List<IObjectPropertiesContext>>();

            // Direct children of the element's object, looked up by the GUID parsed from its
            // string form; children of the first type get paths based on adProperty.m_value, while
            // children of the second type are grouped by a property value for the walk below.
            foreach (var childObject in organizationalUnitChildrenStorage.GetObjectProperties(new System.Guid(adChangeElem.strObjectGuid)))
            {
                var objectType = GetObjectType(childObject);

                if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(TypeManager.GetObjectType(objectType), ResourceStrings.GetString(-1403016113)))
                {
                    propertyValues.AddRange(CreateUserMetaData(childObject, adProperty.m_value));
                    continue;
                }

                if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(TypeManager.GetObjectType(objectType), ResourceStrings.GetString(-1403022292)))
                {
                    var objectName = childObject.GetPropertyValue(ResourceStrings.GetString(-1403023491));
                    // Children sharing the same key have their own children merged into one list.
                    if (!childUsers.ContainsKey(objectName))
                    {
                        childUsers[objectName] = new List<IObjectPropertiesContext>();
                    }
                        
                    childUsers[objectName].AddRange(organizationalUnitChildrenStorage.GetObjectProperties(childObject.ObjectId));
                }
            }

            // Breadth-first walk: each dequeued object of the first type produces metadata based
            // on its group's key, each of the second type adds its children to the queue, and
            // objects of other types are dropped.
            foreach (var childObject in childUsers)
            {
                var originalDn = childObject.Key;
                var childsEnumerator = new Queue<IObjectPropertiesContext>(childObject.Value);
                while (childsEnumerator.Count > 0)
                {
                    var objectContext = childsEnumerator.Dequeue();
                    var objectType = GetObjectType(objectContext);
                    if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(TypeManager.GetObjectType(objectType), ResourceStrings.GetString(-1403016113)))
                    {
                        propertyValues.AddRange(CreateUserMetaData(objectContext, originalDn));
                        continue;
                    }

                    if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(TypeManager.GetObjectType(objectType), ResourceStrings.GetString(-1403022292)))
                    {
                        foreach (var item in organizationalUnitChildrenStorage.GetObjectProperties(objectContext.ObjectId))
                        {
                            childsEnumerator.Enqueue(item);
                        }
                    }
                }
            }

            return propertyValues;
        }
        #endregion

        #region private
        /// <summary>
        /// Reads the type property from the context and, when it is null or empty, takes it from
        /// the first record guidStorage holds for the same object id; First throws if that storage
        /// has none.
        /// </summary>
        private string GetObjectType(IObjectPropertiesContext obj)
        {
            var objValue = obj.GetPropertyValue(ResourceStrings.GetString(-1403024125));
            if (string.IsNullOrEmpty(objValue))
            {
                objValue = guidStorage.GetObjectProperties(obj.ObjectId)
                    .First()
                    .GetPropertyValue(ResourceStrings.GetString(-1403024125));
            }

            return objValue;
        }

        /// <summary>
        /// Parses the name once and stores its full name, name, parent full name and the object id
        /// of the first matching record in distinguishedNameStorage, or null when there is none;
        /// later calls with the identical string return the stored entry.
        /// </summary>
        private DistinguishedNameInfo AddDistinguishedNameToCache(string dn)
        {
            if (!this.distinguishedNameCache.ContainsKey(dn))
            {
                var dName = new DistinguishedName(dn);
                var objectId = this.distinguishedNameStorage.GetObjectProperties(dn).FirstOrDefault()?.ObjectId;
                var info = new DistinguishedNameInfo(dName.FullName);
                info.SetName(dName.Name);
                info.SetParentFullName(dName.Parent.FullName);
                info.SetObjectId(objectId);
                this.distinguishedNameCache[dn] = info;
            }
            return this.distinguishedNameCache[dn];
        }

        /// <summary>
        /// Climbs from dnFrom through its parents, pushing each name, until it reaches an entry
        /// whose object id equals that of dnTo, then replays the pushed names below dnTo and
        /// finally appends objectNameForNewDN. If dnFrom is OU=B,OU=A,DC=x and OU=A has the same id
        /// as dnTo OU=Z,DC=y, only the name of B is pushed and the result is objectNameForNewDN
        /// below B below OU=Z,DC=y. Two missing ids compare equal, so the loop then stops at once.
        /// </summary>
        private string GetUpdatedDistinguishedName(string dnFrom, string dnTo, string objectNameForNewDN)
        {
            var fromName = this.AddDistinguishedNameToCache(dnTo);
            var toName = this.AddDistinguishedNameToCache(dnFrom);

            var fromNameParents = new Stack<string>();
            
            while (!Equals(fromName.GetObjectId(), toName.GetObjectId()))
            {
                fromNameParents.Push(toName.GetName());
                dnFrom = toName.GetParentFullName();
                toName = this.AddDistinguishedNameToCache(dnFrom);
            }

            // The stack pops the name nearest dnTo first, so the original nesting order is
            // rebuilt.
            while (fromNameParents.Count > 0)
            {
                fromName = this.AddDistinguishedNameToCache(DistinguishedName.Combine(fromName.GetFullName(), fromNameParents.Pop()));
            }
            fromName = this.AddDistinguishedNameToCache(DistinguishedName.Combine(fromName.GetFullName(), objectNameForNewDN));
            return fromName.GetFullName();
        }

        private IEnumerable<IPropertyValue> CreateUserMetaData(IObjectPropertiesContext userObject, string originalPath)
        {
            // The user's own distinguished name is split into its container and its name; the
            // container is rebased onto originalPath and the name appended, giving the user's path
            // under that location.
            var dName = this.AddDistinguishedNameToCache(userObject.GetPropertyValue(ResourceStrings.GetString(-1403023491)));
            var originalName = dName.GetParentFullName();
            var userPath = this.GetUpdatedDistinguishedName(originalName, originalPath, dName.GetName());

            if (userPath == null)
            {
                return new IPropertyValue[0];
            }
            // The properties again describe the parent of userPath, that is the rebased container,
            // and are then stamped with values read from the user's context and the first type
            // string.
            var result = CreateDistinguishedNameMetaData(userObject.ObjectId.ToString(), userPath).ToList();

            var objectName = userObject.GetPropertyValue(ResourceStrings.GetString(-1403015177));
            var serverPath = userObject.GetPropertyValue(ResourceStrings.GetString(-1403023528));
            var objectSid = userObject.GetPropertyValue(ResourceStrings.GetString(-1403024066));

            foreach (var metadata in result)
            {
                metadata.ObjectName = objectName;
                metadata.ObjectPath = serverPath;
                metadata.ObjectSid = objectSid;
                metadata.ObjectType = ResourceStrings.GetString(-1403016113);
            }

            return result;
        }

        private IEnumerable<IPropertyValue> CreateDistinguishedNameMetaData(
            string objectGuid,
            string distinguishedNameStr)
        {
            var propertyValue = new List<PropertyValue>();
            // Only the parent of the given name is used; the first property carries it unescaped
            // in distinguished-name form.
            var parentDistinguishedName = new DistinguishedName(distinguishedNameStr).Parent.FullName;
            var distinguishedName = DistinguishedName.Unescape(parentDistinguishedName);
            propertyValue.Add(
                new PropertyValue(objectGuid) { Name = ResourceStrings.GetString(-1403033386), Value = distinguishedName, SingleValued = true });

            // The second property converts the still-escaped parent to canonical form first and
            // unescapes afterwards, so the translator sees the original escaping.
            var nt4Name = DnToCnNameResolver.ConvertName(parentDistinguishedName);
            var canonicalName = escaper.Unescape(nt4Name);
            propertyValue.Add(
                new PropertyValue(objectGuid) { Name = ResourceStrings.GetString(-1403033352), Value = canonicalName, SingleValued = true });

            return propertyValue;
        }

        /// <summary>
        /// Created on first access and reused by later calls on this instance.
        /// </summary>
        private DnToCnNameTranslator DnToCnNameResolver
        {
            get
            {
                if (this.dnToCnNameTranslator == null)
                {
                    this.dnToCnNameTranslator = new DnToCnNameTranslator();
                }

                return this.dnToCnNameTranslator;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Cache entry for one parsed distinguished name; the object id stays null when
        /// distinguishedNameStorage had no record for it.
        /// </summary>
        private sealed class DistinguishedNameInfo
        {
            private string fullName;
            private string name;
            private string parentFullName;
            private System.Guid? objectId;

            public DistinguishedNameInfo(string fullName)
            {
                this.SetFullName(fullName);
            }

            public string GetFullName()
            {
                return this.fullName;
            }

            public void SetFullName(string value)
            {
                this.fullName = value;
            }

            public string GetName()
            {
                return this.name;
            }

            public void SetName(string value)
            {
                this.name = value;
            }

            public string GetParentFullName()
            {
                return this.parentFullName;
            }

            public void SetParentFullName(string value)
            {
                this.parentFullName = value;
            }

            public System.Guid? GetObjectId()
            {
                return this.objectId;
            }

            public void SetObjectId(System.Guid? value)
            {
                this.objectId = value;
            }
        }
    }
}
