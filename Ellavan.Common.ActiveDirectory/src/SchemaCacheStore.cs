/*
 * Keeps schema properties in memory and saves them to a text file, one serialized line per
 * property. Save writes the whole collection through Serialize, replacing the file's contents.
 * Load empties the collection and refills it from the file through FileSchemaPropertiesProvider,
 * but leaves it untouched when the file does not exist. FindProperty goes through the collection's
 * name and GUID indexers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ellavan.Common.ActiveDirectory;

// Stores the schema properties in a file and reads them back from it
internal sealed class SchemaCacheStore
{
    #region Class Members

    // The name of the file where the collection is stored to or read from
    private string m_fileName;
    // The collection of properties
    private readonly SchemaPropertyCollection m_properties = new SchemaPropertyCollection();

    #endregion

    public SchemaCacheStore(string fileName)
    {
        m_fileName = fileName;
    }

    #region Public Methods

    // Reads the new data from the file overwriting the currently present
    public void Load()
    {
        // Call this before any lookup to fill the collection from disk. A constructed store starts
        // empty.
        this.InternalLoad();
    }

    // Writes the collection to the file when it holds any items
    // Does not change the file if the collection is empty
    public void Save()
    {
        if (GetProperties() != null)
        {
            // The static overload returns before touching the disk when the collection has no
            // items, so an empty store never truncates an existing file.
            Save(m_fileName, GetProperties());
        }
    }

    public SchemaPropertyCollection GetProperties()
    {
        return m_properties;
    }

    public SchemaProperty FindProperty(string name)
    {
        return GetProperties()[name];
    }

    public SchemaProperty FindProperty(Guid guid)
    {
        return GetProperties()[guid];
    }
    #endregion

    #region Static Members

    internal static string Serialize(SchemaProperty sp)
    {
        // Fields come in a fixed order: name, five flags written as 0 or 1, syntax, schema GUID
        // and security GUID. Deserialize reads them back by position in that same order.
        var spString = string.Concat(
            sp.Name, ",",
            string.Format(Strings.BinaryToInt32, Convert.ToInt32(sp.IsBackLink)),
            string.Format(Strings.BinaryToInt32, Convert.ToInt32(sp.IsInGlobalCatalog)),
            string.Format(Strings.BinaryToInt32, Convert.ToInt32(sp.IsIndexed)),
            string.Format(Strings.BinaryToInt32, Convert.ToInt32(sp.IsOnTombstonedObject)),
            string.Format(Strings.BinaryToInt32, Convert.ToInt32(sp.IsSingleValued)),
            string.Format(Strings.BinaryToInt32, sp.Syntax),
            string.Format(Strings.BinaryToInt32, sp.SchemaGuid),
            string.Format(Strings.Base10Number, sp.AttributeSecurityGuid));
        return spString;
    }

    /// <summary>
    /// Parses one saved line back into a property and throws ArgumentException unless a comma split
    /// yields exactly nine fields.
    /// </summary>
    internal static SchemaProperty Deserialize(string spString)
    {
        var parts = spString.Split(',');
        if (parts.Length != 9)
            throw new ArgumentException(Strings.IncorrectStrings, spString);
        var sp = new SchemaProperty
        {
            Name = parts[0],
            IsBackLink = Convert.ToBoolean(Convert.ToInt32(parts[1])),
            IsInGlobalCatalog = Convert.ToBoolean(Convert.ToInt32(parts[2])),
            IsIndexed = Convert.ToBoolean(Convert.ToInt32(parts[3])),
            IsOnTombstonedObject = Convert.ToBoolean(Convert.ToInt32(parts[4])),
            IsSingleValued = Convert.ToBoolean(Convert.ToInt32(parts[5])),
            Syntax = (System.DirectoryServices.ActiveDirectory.ActiveDirectorySyntax)Enum.Parse(typeof(System.DirectoryServices.ActiveDirectory.ActiveDirectorySyntax), parts[6]),
            SchemaGuid = new Guid(parts[7]),
            AttributeSecurityGuid = new Guid(parts[8]),
        };
        return sp;
    }

    /// <summary>
    /// Creates the target folder if it is missing. Opening the StreamWriter then overwrites any
    /// existing file instead of appending, so the file holds only the current items.
    /// </summary>
    private static void Save(string fileName, IEnumerable<SchemaProperty> spCollection)
    {
        if (!spCollection.Any())
        {
            return;
        }

        var folder = Path.GetDirectoryName(fileName);

        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        using (var writer = new StreamWriter(fileName))
        {
            foreach (var item in spCollection)
            {
                writer.WriteLine(Serialize(item));
            }
        }
    }

    #endregion

    #region Helper Routine

    private void InternalLoad()
    {
        // A missing file is not an error. The early return keeps whatever the collection already
        // holds.
        if (!File.Exists(m_fileName))
        {
            return;
        }

        // Clearing happens only after the file is known to exist, so Load replaces the contents
        // rather than merging with them.
        GetProperties().Clear();
        // The using block disposes the provider when reading ends, even if a line fails to parse.
        using (var cacheTableReader = new FileSchemaPropertiesProvider(File.OpenRead(m_fileName), true))
        {
            foreach (var spProp in cacheTableReader.GetAllSchemaProperties())
            {
                GetProperties().Add(spProp);
            }
        }
    }

    #endregion Helper Routine
}
