/*
 * Reads schema classes from a stream of text lines, one class per non-empty line, each parsed by
 * SchemaCache.ParseClassLine. Everything is loaded on first use into a read-only list for
 * FindAllClasses and into a SchemaClassCollection for lookups by name or GUID. The stream is read
 * from position 0, so it must be seekable. It is disposed only when ownsStream is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using Ellavan.Common.ActiveDirectory;

internal sealed class FileSchemaClassesProvider : ISchemaClassesProvider, IDisposable
{
    private Stream _stream;
    private bool _ownsStream;
    private ReadOnlyCollection<SchemaClass> _classes;
    private SchemaClassCollection _classDictionary;

    internal FileSchemaClassesProvider(Stream stream, bool ownsStream = false)
    {
        this._stream = stream;
        this._ownsStream = ownsStream;
    }

    public void Dispose()
    {
        if (_ownsStream)
        {
            _stream.Dispose();
        }
    }

    public ReadOnlyCollection<SchemaClass> FindAllClasses()
    {
        return this.GetReadOnlyClasses();
    }

    public SchemaClass FindClass(string className)
    {
        return this.GetClassDictionary()[className];
    }

    public SchemaClass FindClass(Guid schemaIdGuid)
    {
        return this.GetClassDictionary()[schemaIdGuid];
    }

    #region private

    /// <summary>
    /// Both fields are filled together, so whichever accessor runs first reads the stream once for
    /// both.
    /// </summary>
    private void LoadCacheFile()
    {
        this._classes = new ReadOnlyCollection<SchemaClass>(this.GetClasses(this._stream));

        this._classDictionary = new SchemaClassCollection();
        foreach (var schemaClass in this._classes)
        {
            this._classDictionary.Add(schemaClass);
        }
    }

    private ReadOnlyCollection<SchemaClass> GetReadOnlyClasses()
    {
        if (this._classes == null)
        {
            this.LoadCacheFile();
        }
        return this._classes;
    }

    private SchemaClassCollection GetClassDictionary()
    {
        if (this._classDictionary== null)
        {
            this.LoadCacheFile();
        }
        return this._classDictionary;
    }

    /// <summary>
    /// The reader is left undisposed because disposing it would also close the stream. Blank lines
    /// are skipped rather than parsed.
    /// </summary>
    private List<SchemaClass> GetClasses(Stream stream)
    {
        var classes = new List<SchemaClass>();

        var streamReader = new StreamReader(stream);
        // Resetting to 0 before the first read makes a stream that was already written or read get
        // parsed from its start.
        stream.Position = 0;
        while (!streamReader.EndOfStream)
        {
            string l = streamReader.ReadLine();
            if (!string.IsNullOrEmpty(l))
            {
                SchemaClass @class = SchemaCache.ParseClassLine(l);
                classes.Add(@class);
            }
        }
        return classes;
    }

    #endregion
}
