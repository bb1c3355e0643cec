/*
 * For each property on an access entry's trustee, skips the properties the validator omits for the
 * trustee's object type and turns the rest into effective-access rows in the registry. Each
 * property name first resolves to a tracked schema-property object; the first time the tracker
 * reports one as new, a container row is written for it. A name the schema does not know gets a
 * placeholder schema property with a random GUID, cached by name so later entries reuse that GUID
 * for as long as this writer lives. The row's value is the property's stored value, except that
 * one SID property takes the trustee's SID instead.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.Common.ActiveDirectory;

internal sealed class AttributeRowWriter
{
    private readonly EffectivePermissionsRowWriter2 _rowWriter;

    private readonly EntityFactory _entityFactory;

    private readonly ContainersTableWriter _containersWriter;

    private readonly ObjectTracker _objectTracker;

    private readonly ActiveDirectorySchema _schema;

    private readonly PropertyValidator _propertyValidator;

    /// <summary>
    /// Placeholders for names the schema does not know, compared case-insensitively, so names
    /// differing only in case share one GUID and one tracked object.
    /// </summary>
    private readonly Dictionary<string, SchemaProperty> _unknownProperties = new Dictionary<string, SchemaProperty>(StringComparer.OrdinalIgnoreCase);

    public AttributeRowWriter(ListContainersLoader listContainersLoader, ActiveDirectorySchema schema, ObjectTracker objectTracker, ContainersTableWriter containersWriter)
    {
        _rowWriter = new EffectivePermissionsRowWriter2();
        _entityFactory = new EntityFactory();
        _objectTracker = objectTracker;
        _containersWriter = containersWriter;
        _schema = schema;
        _propertyValidator = new PropertyValidator(listContainersLoader);
    }

    public void WriteAttributes(AccessEntry entry, ObjectTypeRegistry registry)
    {
        // Iterates the values of the trustee's property map, so the dictionary keys are not used;
        // each property yields at most one row.
        foreach (ADProp property in entry.Trustee().m_arrProps.Values)
        {
            if (_propertyValidator.IsOmitListContainProperty(entry.Trustee().m_strObjectType, property.m_name))
            {
                continue;
            }
            TrackedObject trackedObject = GetTrackedProperty(property.m_name, registry);
            WriteValue(entry, registry, property, trackedObject);
        }
    }

    private TrackedObject GetTrackedProperty(string name, ObjectTypeRegistry registry)
    {
        SchemaProperty schemaProperty = _schema.FindProperty(name);
        // Lookup order is the schema first, then the placeholder cache; a new placeholder is made
        // only when both miss, so each unknown name gets exactly one GUID.
        if (schemaProperty == null && !_unknownProperties.TryGetValue(name, out schemaProperty))
        {
            // A random GUID stands in for the missing schema GUID, and the property is treated as
            // a directory string.
            schemaProperty = new SchemaProperty
            {
                SchemaGuid = Guid.NewGuid(),
                Name = name,
                Syntax = System.DirectoryServices.ActiveDirectory.ActiveDirectorySyntax.DirectoryString
            };
            _unknownProperties.Add(name, schemaProperty);
        }
        TrackedObject trackedObject = _objectTracker.GetOrAdd(name, schemaProperty.SchemaGuid, SchemaObjectType.Property);
        // Registration happens on every call, even for objects already present, before the
        // new-check below.
        _objectTracker.Register(trackedObject);
        // The container row is written only when the tracker reports the object as new, which
        // keeps repeated properties from adding duplicate container rows.
        if (trackedObject.IsNew)
        {
            _containersWriter.WriteRow(trackedObject, registry);
        }
        return trackedObject;
    }

    private EffectiveAccessEntry WriteValue(AccessEntry entry, ObjectTypeRegistry registry, ADProp property, TrackedObject trackedObject)
    {
        // The value is resolved first because the entry is created from it; population and row
        // filling then depend on the created entry.
        string value = ResolveValue(entry, property.m_name, property.m_value);
        EffectiveAccessEntry accessEntry = _entityFactory.CreateEntry(value);
        _entityFactory.Populate(accessEntry, entry, trackedObject);
        _rowWriter.FillRow(accessEntry, registry, property, entry);
        return accessEntry;
    }

    private string ResolveValue(AccessEntry entry, string name, string value)
    {
        // For the SID property the trustee's SID string replaces whatever value the property
        // carries.
        if (IsSidProperty(name))
        {
            value = entry.Trustee().GetSid();
        }
        return value;
    }

    private bool IsSidProperty(string name)
    {
        // Matches case-insensitively against a resource string, so the property name's casing does
        // not matter.
        return string.Equals(name, ResourceStrings.GetString(-655396256), StringComparison.OrdinalIgnoreCase);
    }
}
