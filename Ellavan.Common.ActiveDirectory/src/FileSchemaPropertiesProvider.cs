/*
 * Reads schema properties from a stream of text lines, one property per non-empty line, each
 * turned into a SchemaProperty by SchemaCacheStore.Deserialize. On first use it loads the whole
 * stream into a read-only list for GetAllSchemaProperties and into a SchemaPropertyCollection for
 * lookups by name or GUID. Later calls reuse both. The stream must be seekable because reading
 * starts by setting its position to 0. It is disposed only when ownsStream is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using Ellavan.Common.ActiveDirectory;

internal sealed class FileSchemaPropertiesProvider : ISchemaPropertyLocator, IDisposable
{
    private Stream _stream;
    private bool _ownsStream;
    private ReadOnlyCollection<SchemaProperty> _properties;
    private SchemaPropertyCollection _schemaPropertyCollection;

    internal FileSchemaPropertiesProvider(Stream stream, bool ownsStream = false)
    {
        this._stream = stream;
        this._ownsStream = ownsStream;
    }

    public void Dispose()
    {
        if (this._ownsStream)
        {
            this._stream.Dispose();
        }
    }

    public ReadOnlyCollection<SchemaProperty> GetAllSchemaProperties()
    {
        return this.GetReadOnlyProperties();
    }

    public SchemaProperty FindSchemaProperty(string propertyName)
    {
        return this.GetPropertyDictionary()[propertyName];
    }

    public SchemaProperty FindSchemaProperty(Guid schemaIdGuid)
    {
        return this.GetPropertyDictionary()[schemaIdGuid];
    }

    #region private

    /// <summary>
    /// Fills the list and the lookup collection in one pass, so either accessor can trigger the
    /// single load.
    /// </summary>
    private void LoadCacheFile()
    {
        this._properties = new ReadOnlyCollection<SchemaProperty>(GetProperties(this._stream));

        this._schemaPropertyCollection = new SchemaPropertyCollection();
        foreach (var schemaProperty in this._properties)
        {
            this._schemaPropertyCollection.Add(schemaProperty);
        }
    }

    private ReadOnlyCollection<SchemaProperty> GetReadOnlyProperties()
    {
        if (this._properties == null)
        {
            this.LoadCacheFile();
        }
        return this._properties;
    }

    private SchemaPropertyCollection GetPropertyDictionary()
    {
        if (this._schemaPropertyCollection == null)
        {
            this.LoadCacheFile();
        }
        return this._schemaPropertyCollection;
    }

    /// <summary>
    /// Returns a new list on each call. The StreamReader is not disposed, so the stream stays open
    /// for its owner.
    /// </summary>
    private static List<SchemaProperty> GetProperties(Stream stream)
    {
        var list = new List<SchemaProperty>();

        var streamReader = new StreamReader(stream);
        // Seeking back to 0 lets a stream the caller has just written be read from its start.
        stream.Position = 0;
        while (!streamReader.EndOfStream)
        {
            string l = streamReader.ReadLine();
            if (!string.IsNullOrEmpty(l))
            {
                var schemaPropertyItem = SchemaCacheStore.Deserialize(l);
                list.Add(schemaPropertyItem);
            }
        }
        return list;
    }

    #endregion
}
