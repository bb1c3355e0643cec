// Written from its callers (SqlRecordReaderBase and AicOperator.ResourceAccessDataReader): the base
// class was lost from this assembly.
using System;
using System.Collections;
using System.Data.Common;
using Microsoft.SqlServer.Server;

/// <summary>
/// A forward-only reader over records that a subclass builds one per Read and puts into Record. The
/// subclass gives the row count state (HasRows, IsClosed, Read, Close), FieldCount, the schema and
/// the CLR field types; every value getter here reads the current Record.
/// </summary>
internal abstract class DataReaderBase : DbDataReader
{
    /// <summary>
    /// The current row; set by Read in the subclass.
    /// </summary>
    protected SqlDataRecord Record { get; set; }

    /// <summary>
    /// The CLR type of each field, in field order.
    /// </summary>
    protected abstract Type[] GetFieldTypes();

    public override int Depth => 0;

    public override int RecordsAffected => -1;

    public override bool NextResult() => false;

    public override object this[int ordinal] => GetValue(ordinal);

    public override object this[string name] => GetValue(GetOrdinal(name));

    public override Type GetFieldType(int ordinal) => GetFieldTypes()[ordinal];

    public override string GetName(int ordinal) => Record.GetName(ordinal);

    public override int GetOrdinal(string name) => Record.GetOrdinal(name);

    public override string GetDataTypeName(int ordinal) => Record.GetDataTypeName(ordinal);

    public override object GetValue(int ordinal) => Record.GetValue(ordinal);

    public override int GetValues(object[] values) => Record.GetValues(values);

    public override bool IsDBNull(int ordinal) => Record.IsDBNull(ordinal);

    public override bool GetBoolean(int ordinal) => Record.GetBoolean(ordinal);

    public override byte GetByte(int ordinal) => Record.GetByte(ordinal);

    public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => Record.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);

    public override char GetChar(int ordinal) => Record.GetChar(ordinal);

    public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => Record.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

    public override DateTime GetDateTime(int ordinal) => Record.GetDateTime(ordinal);

    public override decimal GetDecimal(int ordinal) => Record.GetDecimal(ordinal);

    public override double GetDouble(int ordinal) => Record.GetDouble(ordinal);

    public override float GetFloat(int ordinal) => Record.GetFloat(ordinal);

    public override Guid GetGuid(int ordinal) => Record.GetGuid(ordinal);

    public override short GetInt16(int ordinal) => Record.GetInt16(ordinal);

    public override int GetInt32(int ordinal) => Record.GetInt32(ordinal);

    public override long GetInt64(int ordinal) => Record.GetInt64(ordinal);

    public override string GetString(int ordinal) => Record.GetString(ordinal);

    public override IEnumerator GetEnumerator() => new DbEnumerator(this);
}
