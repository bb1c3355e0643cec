using System;
using System.IO;
using System.Linq;
using Ellavan.Common.ActiveDirectory;

internal sealed class SchemaCache
{
    /// <summary>
    /// Name of the file used to store the list of known schema class using this class.
    /// </summary>
    private string storePath;

    /// <summary>
    /// List of known schema classes.
    /// </summary>
    private readonly SchemaClassCollection schemaClasses =
        new SchemaClassCollection();

    #region Constructors

    /// <summary>
    /// Create a new instance of the <see cref="SchemaCache"/> using the
    /// specified file as the backing store.
    /// </summary>
    /// <param name="storePath">Path to the file that is used as the
    /// backing store of this instance.</param>
    public SchemaCache(string storePath)
    {
        this.storePath = storePath;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Load the data from the backing store.
    /// </summary>
    public void Load()
    {
        ReadFile();
    }

    /// <summary>
    /// Save the data to the backing store.
    /// </summary>
    public void Save()
    {
        // An empty collection is never written, so an existing file keeps its old content.
        if (!GetClasses().Any())
            return;

        SaveFile(this.storePath, GetClasses());
    }

    /// <summary>
    /// Find the specified class using it's name.
    /// </summary>
    /// <param name="className">Name of the class to find.</param>
    /// <returns>Instance of <see cref="SchemaClass"/> containing the information
    /// about the requested schema class.</returns>
    public SchemaClass FindByName(string className)
    {
        // Lookup behaviour for an unknown name depends on SchemaClassCollection's indexer.
        return GetClasses()[className];
    }

    /// <summary>
    /// Find the specified class using it's unique ID.
    /// </summary>
    /// <param name="guid">Unique ID of the class to find.</param>
    /// <returns>Instance of <see cref="SchemaClass"/> containing the information
    /// about the requested schema class.</returns>
    public SchemaClass FindByGuid(Guid guid)
    {
        return GetClasses()[guid];
    }

    /// <summary>
    /// Return the list of schema classes this loader has.
    /// </summary>
    /// <value>Instance of <see cref="SchemaClassCollection"/> containing the
    /// all known schema classes.</value>
    public SchemaClassCollection GetClasses()
    {
        return this.schemaClasses;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Format an instance of <see cref="SchemaClass"/> object into a string
    /// that could be stored in the text file.
    /// </summary>
    /// <param name="schemaClass">Instance of the class to format.</param>
    /// <returns>Formatted string.</returns>
    internal static string FormatClassLine(SchemaClass schemaClass)
    {
        // The GUID sits between the first two separators, with no separator before the inferiors,
        // so the line parses to four comma fields only if the format strings supply the matching
        // commas.
        return String.Concat(
            schemaClass.Name,
            EncryptedStringCache.GetString(73457229),
            string.Format(EncryptedStringCache.GetString(73454258), schemaClass.SchemaGuid),
            FormatArray(schemaClass.PossibleInferiors),
            EncryptedStringCache.GetString(73457229),
            FormatArray(schemaClass.AllowedAttributes));
    }

    /// <summary>
    /// Parse the formatted string into an instance of <see cref="SchemaClass"/> object.
    /// </summary>
    /// <param name="schemaClassString">String containing information about schema class.</param>
    /// <returns>Instance of <see cref="SchemaClass"/> object.</returns>
    internal static SchemaClass ParseClassLine(string schemaClassString)
    {
        // Names or list items containing commas would break the four-field split and cause an
        // exception here.
        var items = schemaClassString.Split(new char[] { ',' });

        // Any line that does not split into exactly four fields is rejected.
        if (items.Length != 4)
            throw new ArgumentException(EncryptedStringCache.GetString(73454253), schemaClassString);

        return new SchemaClass(
            string.IsNullOrEmpty(items[2]) ? new string[0] : items[2].Split(new char[] { ';' }),
            string.IsNullOrEmpty(items[3]) ? new string[0] : items[3].Split(new char[] { ';' })
        )
        {
            Name = items[0],
            SchemaGuid = new Guid(items[1])
        };
    }

    /// <summary>
    /// Join the items of the list into a single string.
    /// </summary>
    private static string FormatArray(System.Collections.ObjectModel.ReadOnlyCollection<string> list)
    {
        return string.Join(EncryptedStringCache.GetString(73454222), list.ToArray());
    }

    /// <summary>
    /// Save the information about the schema classes to the specified file.
    /// </summary>
    /// <param name="storePath">Path to the file where the schema classes information must be stored.</param>
    /// <param name="classes">List of schema classes to store.</param>
    private static void SaveFile(string storePath, System.Collections.Generic.IEnumerable<SchemaClass> classes)
    {
        if (!classes.Any())
            return;

        // The folder is created on demand before writing.
        var folder = System.IO.Path.GetDirectoryName(storePath);

        if (!Directory.Exists(folder))
            Directory.CreateDirectory(folder);

        // StreamWriter overwrites the whole file, so the file always reflects only the current
        // collection.
        using (StreamWriter file = new StreamWriter(storePath))
        {
            foreach (SchemaClass schemaClass in classes)
            {
                file.WriteLine(FormatClassLine(schemaClass));
            }
        }
    }

    /// <summary>
    /// Load the information about the schema classes from the backing store.
    /// </summary>
    private void ReadFile()
    {
        // A missing file leaves the current collection untouched rather than clearing it.
        if (!File.Exists(this.storePath))
            return;

        // Cleared before reading so a load replaces, not merges, the known classes.
        this.schemaClasses.Clear();

        // The stream is handed to the reader; the true flag makes it responsible for closing the
        // file.
        using (FileSchemaClassesProvider reader =
            new FileSchemaClassesProvider(File.OpenRead(this.storePath), true))
        {
            foreach (SchemaClass schemaClass in reader.FindAllClasses())
            {
                this.schemaClasses.Add(schemaClass);
            }
        }
    }

    #endregion
}
