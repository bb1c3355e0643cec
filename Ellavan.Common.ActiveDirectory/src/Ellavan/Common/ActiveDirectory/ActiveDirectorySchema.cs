/*
 * Gives callers one entry point for schema lookups by splitting them between two injected
 * providers. Class lookups, whether by LDAP display name, by GUID or for all classes, go to the
 * classes provider, and property lookups go to the property locator. The class keeps no cache or
 * state beyond the two references set once in the internal constructor, so every result, null or
 * exception comes straight from the provider.
 */
using System;
using System.Collections.ObjectModel;
using System.DirectoryServices;

namespace Ellavan.Common.ActiveDirectory
{
    public class ActiveDirectorySchema
    {
        /// <summary>
        /// The object class 011's AlertDump falls back to when a stored class list can't be read:
        /// "top", the class every directory object derives from (the value is chosen here).
        /// </summary>
        public const string UnmarshalObjectClass = "top";

        private ISchemaClassesProvider _schemaClassesProvider;
        private ISchemaPropertyLocator _schemaPropertiesProvider;

        /// <summary>
        /// Neither argument is checked, so a null provider only shows up as a
        /// NullReferenceException on the first lookup that needs it.
        /// </summary>
        internal ActiveDirectorySchema(ISchemaClassesProvider schemaClassesProvider, ISchemaPropertyLocator schemaPropertiesProvider)
        {
            _schemaClassesProvider = schemaClassesProvider;
            _schemaPropertiesProvider = schemaPropertiesProvider;
        }

        public SchemaClass FindClass(string ldapDisplayName)
        {
            return _schemaClassesProvider.FindClass(ldapDisplayName);
        }

        public SchemaClass FindClass(System.Guid schemaGuid)
        {
            return _schemaClassesProvider.FindClass(schemaGuid);
        }

        public ReadOnlyCollection<SchemaClass> FindAllClasses()
        {
            return _schemaClassesProvider.FindAllClasses();
        }

        public SchemaProperty FindProperty(string ldapDisplayName)
        {
            return _schemaPropertiesProvider.FindSchemaProperty(ldapDisplayName);
        }

        public SchemaProperty FindProperty(System.Guid schemaGuid)
        {
            return _schemaPropertiesProvider.FindSchemaProperty(schemaGuid);
        }

        /// <summary>
        /// Listing all properties maps to GetAllSchemaProperties on the locator, while listing all
        /// classes maps to FindAllClasses on the classes provider.
        /// </summary>
        public ReadOnlyCollection<SchemaProperty> FindAllProperties()
        {
            return _schemaPropertiesProvider.GetAllSchemaProperties();
        }
    }
}
