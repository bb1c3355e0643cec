/*
 * Implements ISchemaClassesProvider over the framework ActiveDirectorySchema. Each directory class
 * becomes a SchemaClass holding its name, schema GUID, the names of its possible inferior classes
 * and the names of its properties. The full class list is read from the directory on first use and
 * reused for the life of the instance. Each framework schema object is disposed as soon as its
 * data has been copied.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using Ellavan.Common.ActiveDirectory;
// The framework schema is read here, not the Ellavan front of the same name.
using ActiveDirectorySchema = System.DirectoryServices.ActiveDirectory.ActiveDirectorySchema;

internal sealed class SchemaClassProvider : ISchemaClassesProvider
{
    private SchemaClassCollection m_classCache;
    private readonly ActiveDirectorySchema m_schema;

    public SchemaClassProvider(ActiveDirectorySchema schema)
    {
        this.m_schema = schema;
    }

    private SchemaClassCollection SchemaCache()
    {
        if (m_classCache == null)
        {
            // The cache is built in a local variable and stored only when complete. If enumeration
            // throws, m_classCache stays null and the next call starts over.
            var cache = new SchemaClassCollection();
            var protoClasses = this.m_schema.FindAllClasses();
            foreach (ActiveDirectorySchemaClass adClass in protoClasses)
            {
                cache.Add(TransformClass(adClass));
                // Disposal is safe at this point because TransformClass has already copied
                // everything it needs from adClass.
                adClass.Dispose();
            }
            m_classCache = cache;
        }

        return this.m_classCache;
    }

    public ReadOnlyCollection<SchemaClass> FindAllClasses()
    {
        // Each call returns a new list wrapped as read-only, so callers cannot add to or remove
        // from the cached collection.
        return new ReadOnlyCollection<SchemaClass>(SchemaCache().ToList());
    }

    public SchemaClass FindClass(Guid nameIndex)
    {
        return SchemaCache()[nameIndex];
    }
    public SchemaClass FindClass(string nameIndex)
    {
        return SchemaCache()[nameIndex];
    }

    private static SchemaClass TransformClass(ActiveDirectorySchemaClass schemaClass)
    {
        var listPossibleInferiors = new List<string>();
        // Mandatory and optional property names go into one list, mandatory first. SchemaClass
        // does not keep track of which kind a name was.
        var listMandatoryOrOptionalProperties = new List<string>();
        foreach (ActiveDirectorySchemaClass x in schemaClass.PossibleInferiors)
        {
            listPossibleInferiors.Add(x.Name);
            x.Dispose();
        }
        foreach (ActiveDirectorySchemaProperty x in schemaClass.MandatoryProperties)
        {
            listMandatoryOrOptionalProperties.Add(x.Name);
            x.Dispose();
        }
        foreach (ActiveDirectorySchemaProperty x in schemaClass.OptionalProperties)
        {
            listMandatoryOrOptionalProperties.Add(x.Name);
            x.Dispose();
        }
        var schema = new SchemaClass(listPossibleInferiors, listMandatoryOrOptionalProperties)
        {
            Name = schemaClass.Name,
            SchemaGuid = schemaClass.SchemaGuid,
        };
        return schema;
    }

}
