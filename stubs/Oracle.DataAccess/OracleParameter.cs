// Stands in for ODP.NET's Oracle.DataAccess.Client.OracleParameter, OracleParameterCollection and
// OracleDbType. Like ODP.NET's, the parameter is IDisposable (callers put it in a using block).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Oracle.DataAccess.Client
{
    public enum OracleDbType
    {
        Varchar2 = 126,
        Decimal = 107,
    }

    public sealed class OracleParameter : DbParameter, IDisposable
    {
        public OracleParameter() { }

        public OracleParameter(string parameterName, OracleDbType type, ParameterDirection direction)
        {
            ParameterName = parameterName;
            OracleDbType = type;
            Direction = direction;
        }

        public OracleParameter(string parameterName, OracleDbType type, int size, object value, ParameterDirection direction)
            : this(parameterName, type, direction)
        {
            Size = size;
            Value = value;
        }

        public OracleDbType OracleDbType { get; set; } = OracleDbType.Varchar2;

        public override DbType DbType
        {
            get => OracleDbType == OracleDbType.Decimal ? DbType.Decimal : DbType.String;
            set => OracleDbType = value == DbType.Decimal ? OracleDbType.Decimal : OracleDbType.Varchar2;
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; }

        public override string ParameterName { get; set; } = string.Empty;

        public override int Size { get; set; }

        public override string SourceColumn { get; set; } = string.Empty;

        public override bool SourceColumnNullMapping { get; set; }

        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

        public override object Value { get; set; }

        public override void ResetDbType() => OracleDbType = OracleDbType.Varchar2;

        public void Dispose() { Value = null; }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> items = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter parameter)
        {
            items.Add(parameter);
            return parameter;
        }

        public override int Count => items.Count;

        public override object SyncRoot => ((ICollection)items).SyncRoot;

        public override int Add(object value)
        {
            items.Add((OracleParameter)value);
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var value in values) Add(value);
        }

        public override void Clear() => items.Clear();

        public override bool Contains(object value) => items.Contains(value as OracleParameter);

        public override bool Contains(string value) => IndexOf(value) >= 0;

        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);

        public override IEnumerator GetEnumerator() => items.GetEnumerator();

        public override int IndexOf(object value) => items.IndexOf(value as OracleParameter);

        public override int IndexOf(string parameterName) => items.FindIndex(p => p.ParameterName == parameterName);

        public override void Insert(int index, object value) => items.Insert(index, (OracleParameter)value);

        public override void Remove(object value) => items.Remove(value as OracleParameter);

        public override void RemoveAt(int index) => items.RemoveAt(index);

        public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));

        protected override DbParameter GetParameter(int index) => items[index];

        protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];

        protected override void SetParameter(int index, DbParameter value) => items[index] = (OracleParameter)value;

        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = (OracleParameter)value;
    }
}
