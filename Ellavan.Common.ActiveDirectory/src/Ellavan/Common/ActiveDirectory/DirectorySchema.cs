using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.IO;

namespace Ellavan.Common.ActiveDirectory
{
    /// <summary>
    /// Provides an ability to create an Active Directory schema instance from different sources. 
    /// </summary>
    public static class DirectorySchema
    {
        /// <summary>
        /// Retrieves the ActiveDirectorySchema from specified connection.
        /// </summary>
        /// <param name="connection">Connection to Active Directory instance.</param>
        /// <returns>The Active Directory schema.</returns>
        public static ActiveDirectorySchema GetSchema(LdapConnection connection)
        {
            var schemaPropertiesProvider = new LdapSchemaPropertiesProvider(connection);

            return new ActiveDirectorySchema(new LdapSchemaClassesProvider(connection), schemaPropertiesProvider);
        }

        /// <summary>
        /// Retrieves the default schema.
        /// </summary>
        /// <returns>The default Active Directory schema.</returns>
        public static ActiveDirectorySchema GetDefaultSchema()
        {
            // The default schema comes from embedded resources, so it works without a connection
            // or cache directory.
            var schemaBaseDnProvider = new FileSchemaPropertiesProvider(new MemoryStream(ResourceStrings.GetAlternateResourceBytes(), true), false);

            return new ActiveDirectorySchema(new FileSchemaClassesProvider(new MemoryStream(ResourceStrings.GetResourceBytes(), true), true), schemaBaseDnProvider);
        }

        /// <summary>
        /// Retrieves schema from a files located in specified directory.
        /// </summary>
        /// <param name="schemaCacheDirectory">The directory where schema is cached.</param>
        /// <returns>The Active Directory schema.</returns>
        public static ActiveDirectorySchema GetSchema(string schemaCacheDirectory)
        {
            // Both cache files must exist; if either is missing, null is returned so the caller
            // can fall back to another source.
            string schemaBaseDNPath = Path.Combine(schemaCacheDirectory, CachedSchemaPaths.SchemaBaseDNFileName);
            string schemaClassesPath = Path.Combine(schemaCacheDirectory, CachedSchemaPaths.SchemaClassesFileName);

            if (File.Exists(schemaBaseDNPath) && File.Exists(schemaClassesPath))
            {
                // Both streams are opened read-only with shared read access, so several processes
                // can load the same cache at once.
                var deafultSchemaBaseDNProvider = new FileSchemaPropertiesProvider(new FileStream(schemaBaseDNPath, FileMode.Open,
                                                                                        FileAccess.Read,
                                                                                        FileShare.Read), true);
                return new ActiveDirectorySchema(
                    new FileSchemaClassesProvider(
                        new FileStream(schemaClassesPath, FileMode.Open,
                                       FileAccess.Read,
                                       FileShare.Read), true), deafultSchemaBaseDNProvider);
            }

            return null;
        }

        /// <summary>
        /// Retrieves the ActiveDirectorySchema, cache result to specified directory.
        /// </summary>
        /// <param name="connection">Connection to Active Directory instance.</param>
        /// <param name="schemaCacheDirectory">The directory where schema should be cached.</param>
        /// <returns>The Active Directory schema.</returns>
        public static ActiveDirectorySchema GetSchema(LdapConnection connection, string schemaCacheDirectory)
        {
            string schemaBaseDNPath = Path.Combine(schemaCacheDirectory, CachedSchemaPaths.SchemaBaseDNFileName);
            string schemaClassesPath = Path.Combine(schemaCacheDirectory, CachedSchemaPaths.SchemaClassesFileName);

            // Values fetched over LDAP are written to the cache files, which GetSchema(string) can
            // later read without a server.
            var schemaBaseDNProvider = new SchemaPropertyCache(new LdapSchemaPropertiesProvider(connection), schemaBaseDNPath);

            return new ActiveDirectorySchema(new CachingSchemaClassesProvider(new LdapSchemaClassesProvider(connection), schemaClassesPath), schemaBaseDNProvider);
        }

        /// <summary>
        /// Wraps schema used <see cref="System.DirectoryServices.ActiveDirectory.ActiveDirectorySchema"/>.
        /// </summary>
        /// <param name="schema">The shcema to wrap.</param>
        public static ActiveDirectorySchema WrapSchema(System.DirectoryServices.ActiveDirectory.ActiveDirectorySchema schema, string schemaCacheDirectory)
        {
            string schemaBaseDNPath = Path.Combine(schemaCacheDirectory, CachedSchemaPaths.SchemaBaseDNFileName);
            string schemaClassesPath = Path.Combine(schemaCacheDirectory, CachedSchemaPaths.SchemaClassesFileName);

            // This reuses the same cache file names as the LDAP path, so either source can fill
            // the cache for file-based loading.
            var schemaBaseDNProvider = new SchemaPropertyCache(new SchemaPropertyProvider(schema), schemaBaseDNPath);

            return new ActiveDirectorySchema(new CachingSchemaClassesProvider(new SchemaClassProvider(schema), schemaClassesPath), schemaBaseDNProvider);
        }

    }
}
