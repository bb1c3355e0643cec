using System;
using System.Globalization;
using System.Text;
using Ellavan.SQLA.Sit.ObjectModel;

/// <summary>
/// The line format of the snapshot archive: fields separated by tabs, a securable object's common
/// fields first (ids, name, path, owner, parent), then the fields its serializer adds. Text is
/// escaped so that a field never holds a tab or a line break; null is written as an empty field.
/// </summary>
internal static class SerializationHelper
{
    private const char Separator = '\t';
    private const int SecurableFieldCount = 10;

    public static string Join(SitSecurableObject obj, params object[] rest)
    {
        object[] all = new object[SecurableFieldCount + rest.Length];
        all[0] = obj.MajorId;
        all[1] = obj.MinorId;
        all[2] = obj.DbScope;
        all[3] = obj.Name;
        all[4] = obj.Path;
        all[5] = obj.Owner;
        all[6] = obj.ParentId?.Id;
        all[7] = obj.ParentId?.Type;
        all[8] = obj.ParentId?.DbScope;
        all[9] = obj.ParentId?.ObjectScope;
        Array.Copy(rest, 0, all, SecurableFieldCount, rest.Length);
        return Join(all);
    }

    public static string Join(params object[] values)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < values.Length; i++)
        {
            if (i > 0)
                sb.Append(Separator);
            sb.Append(Escape(Format(values[i])));
        }
        return sb.ToString();
    }

    /// <summary>Splits a line written by Join(params object[]); it must hold exactly count fields.</summary>
    public static string[] Split(string line, int count)
    {
        string[] fields = line.Split(Separator);
        if (fields.Length != count)
            throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Expected {0} fields, found {1}: {2}", count, fields.Length, line));
        for (int i = 0; i < fields.Length; i++)
            fields[i] = Unescape(fields[i]);
        return fields;
    }

    /// <summary>Fills obj from a line written by Join(obj) with no further fields.</summary>
    public static void Split(string line, SitSecurableObject obj)
    {
        Split(line, obj, 0);
    }

    /// <summary>Fills obj's common fields and returns the count fields its serializer added.</summary>
    public static string[] Split(string line, SitSecurableObject obj, int count)
    {
        string[] fields = Split(line, SecurableFieldCount + count);
        obj.MajorId = int.Parse(fields[0], CultureInfo.InvariantCulture);
        obj.MinorId = int.Parse(fields[1], CultureInfo.InvariantCulture);
        obj.DbScope = ParseNullableInt(fields[2]);
        obj.Name = fields[3];
        obj.Path = fields[4];
        obj.Owner = ParseNullableInt(fields[5]);
        obj.ParentId = fields[6] == null ? null : ParseObjectId(fields[6], fields[7], fields[8], fields[9]);
        string[] rest = new string[count];
        Array.Copy(fields, SecurableFieldCount, rest, 0, count);
        return rest;
    }

    public static ObjectId ParseObjectId(string id, string type, string dbScope, string objectScope)
    {
        return new ObjectId
        {
            Id = int.Parse(id, CultureInfo.InvariantCulture),
            Type = (ObjectType)Enum.Parse(typeof(ObjectType), type),
            DbScope = ParseNullableInt(dbScope),
            ObjectScope = ParseNullableInt(objectScope)
        };
    }

    public static DateTime ParseDateTime(string value, DateTimeKind kind)
    {
        return DateTime.SpecifyKind(DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind), kind);
    }

    /// <summary>An enum value as its name, so the archive holds readable text.</summary>
    public static string GetEnumValue(Enum value)
    {
        return value == null ? null : value.ToString();
    }

    private static int? ParseNullableInt(string value)
    {
        return value == null ? (int?)null : int.Parse(value, CultureInfo.InvariantCulture);
    }

    private static string Format(object value)
    {
        if (value == null)
            return null;
        if (value is DateTime)
            return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
        IFormattable formattable = value as IFormattable;
        return formattable != null && !(value is Enum) ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
    }

    private static string Escape(string value)
    {
        if (value == null)
            return string.Empty;
        // A lone backslash marks an empty, non-null string.
        if (value.Length == 0)
            return "\\";
        return value.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
    }

    private static string Unescape(string field)
    {
        if (field.Length == 0)
            return null;
        if (field == "\\")
            return string.Empty;
        StringBuilder sb = new StringBuilder(field.Length);
        for (int i = 0; i < field.Length; i++)
        {
            char c = field[i];
            if (c == '\\' && i + 1 < field.Length)
            {
                char n = field[++i];
                sb.Append(n == 't' ? '\t' : n == 'r' ? '\r' : n == 'n' ? '\n' : n);
            }
            else
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }
}
