/*
 * Read-only storage over snapshot lines that turns the text of one line into an
 * ObjectPropertiesContext keyed by the object's GUID, holding its unescaped canonical name plus
 * every parsed property value.
 */
using Ellavan.ADA.Common.Utils;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.Snapshot
{
    public class SnapshotReadOnlyStorage<T> : ObjectPropertiesReadOnlyStorage<T>
    {
        private string m_domainName;

        internal SnapshotReadOnlyStorage(IObjectPropertiesStorageMap<T> storageMap, PositionableStreamReader fileToRead, string domainName, bool hasHeaderLine = false) :
            base(storageMap, fileToRead, hasHeaderLine)
        {
            this.m_domainName = domainName;
        }

        protected override IObjectPropertiesContext CreateContext(string contents)
        {
            // A null result means the line is not recognized as snapshot object data, and the
            // method then returns null instead of a context.
            var mapData = SnapshotMapDataFactory.Create(contents, 0L);
            if (mapData != null)
            {
                var context = new ObjectPropertiesContext(mapData.Guid);
                var adObject = new ADObject(contents, m_domainName);

                adObject.FillFields();
                context.UpdatePropertyValue("CanonicalName", CharacterEscaper.UnescapeString(adObject.CanonicalName));

                if (adObject.m_arrProps != null)
                {
                    if (adObject.m_arrProps.Count > 0)
                    {
                        // Properties are written after CanonicalName, so a parsed property under
                        // that same key replaces the unescaped value set just above.
                        foreach (System.Collections.DictionaryEntry property in adObject.m_arrProps)
                        {
                            var prop = (ADProp)property.Value;
                            context.UpdatePropertyValue((string)property.Key, prop.m_value);
                        }
                    }
                }

                return context;
            }

            return null;
        }
    }
}
