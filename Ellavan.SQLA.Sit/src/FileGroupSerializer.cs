/*
 * Turns a FileGroup into one record of five fields and back: Id, Name, IsDefault, IsSystem and
 * IsReadOnly.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using System;

internal sealed class FileGroupSerializer : SerializerBase<FileGroup>
{
    public override string TableName
    {
        get { return "FileGroup"; }
    }

    public override string Serialize(FileGroup fileGroup)
    {
        return SerializationHelper.Join(new object[] { fileGroup.Id, fileGroup.Name, fileGroup.IsDefault, fileGroup.IsSystem, fileGroup.IsReadOnly });
    }

    public override FileGroup Deserialize(string data)
    {
        // Split must return exactly five tokens, read back in the order Serialize wrote them;
        // Int32.Parse or Boolean.Parse throws on a malformed field.
        var tokens = SerializationHelper.Split(data, 5);
        return new FileGroup
        {
            Id = Int32.Parse(tokens[0]),
            Name = tokens[1],
            IsDefault = Boolean.Parse(tokens[2]),
            IsSystem = Boolean.Parse(tokens[3]),
            IsReadOnly = Boolean.Parse(tokens[4])
        };
    }
}
