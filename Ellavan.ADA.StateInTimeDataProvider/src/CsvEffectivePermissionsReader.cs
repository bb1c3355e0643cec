/*
 * Reads effective-permission CSV rows for one schema object, with the file chosen by a cookie and
 * a base path. Assigning the cookie property swaps in a reader from the cache. Reading the
 * property writes the reader's current position into the cookie, so reading can resume there
 * later. The header is read lazily by seeking to the start of the stream. Column value types come
 * from the static table header for the cookie's schema object, not from the file.
 */
using System;
using Ellavan.ADA.Common;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;

internal sealed class CsvEffectivePermissionsReader : IEffectivePermissionsReader, IDisposable
{
    private readonly CsvReaderCache _readerCache;

    private CsvReader _reader;

    private string[] _currentRow;

    private string[] _header;

    private DataType[] _valueTypes;

    private EffectivePermissionsCookie _cookie;

    private string _basePath;

    public CsvEffectivePermissionsReader(EffectivePermissionsCookie cookie, string basePath)
    {
        // The cache must exist before the cookie assignment below, because the setter asks it for
        // a reader.
        _readerCache = new CsvReaderCache();
        _basePath = basePath;
        LastReadEffectivePermissionsCookie = cookie;
    }

    public void Dispose()
    {
        _reader.Dispose();
        _readerCache.Dispose();
    }

    /// <summary>
    /// Valid only after ReadHeader has filled the header.
    /// </summary>
    public int FieldCount
    {
        get
        {
            return _header.Length;
        }
    }

    public EffectivePermissionsCookie LastReadEffectivePermissionsCookie
    {
        get
        {
            // Returns the same cookie instance each time, with its FilePosition overwritten by the
            // reader's current position.
            _cookie.FilePosition = _reader.Position;
            return _cookie;
        }
        set
        {
            _cookie = value;
            _reader = _readerCache.GetReader(_cookie, _basePath);
        }
    }

    public string GetCurrentString(int index)
    {
        return _currentRow[index];
    }

    public string[] ReadHeader()
    {
        if (_header == null)
        {
            _header = ReadFirstRow();
        }
        return _header;
    }

    /// <summary>
    /// At end of stream this returns false and leaves the previous current row in place.
    /// </summary>
    public bool MoveNext()
    {
        if (!_reader.EndOfStream)
        {
            _currentRow = _reader.ReadCsvRow();
        }
        else
            return false;
        return true;
    }

    /// <summary>
    /// Advances the reader without touching the current row, so GetCurrentString still returns the
    /// row from the last MoveNext.
    /// </summary>
    public string[] ReadRow()
    {
        return _reader.ReadCsvRow();
    }

    public bool IsEndOfStream
    {
        get
        {
            return _reader.EndOfStream;
        }
    }

    public DataType[] GetValuesType()
    {
        if (_valueTypes == null)
        {
            _valueTypes = CreateValueTypes();
        }
        return _valueTypes;
    }

    private DataType[] CreateValueTypes()
    {
        // The cookie's schema object, cast to int, indexes the static header table, and each
        // column's declared type is copied in order.
        DataType[] val = new DataType[EffectivePermissionsSchemaObjectConst.SchemaObjectsTableHeader[(int)_cookie.SchemaObject].TableHeader.Length];
        for (int i = 0; i < val.Length; i++)
        {
            val[i] = EffectivePermissionsSchemaObjectConst.SchemaObjectsTableHeader[(int)_cookie.SchemaObject].TableHeader[i].Type;
        }
        return val;
    }

    private string[] ReadFirstRow()
    {
        // Saves the position, seeks to 0 and reads the header row, then restores the position only
        // if it was past 0. Example: from position 0 the reader is left just after the header, so
        // the next MoveNext yields the first data row.
        long position = _reader.Position;
        _reader.Position = 0L;
        string[] result = _reader.ReadCsvRow();
        if (position > 0)
        {
            _reader.Position = position;
        }
        return result;
    }
}
