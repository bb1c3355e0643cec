/*
 * Stores the state-in-time uploader's thread priority as an XML settings file in a given
 * directory. SitUploaderSettings keeps the priority as an integer for serialization and exposes it
 * as a ThreadPriority. SitUploaderSettingsManager reads the file through a synchronized file
 * storage and writes defaults back when loading fails.
 */
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;
using System.IO;
using System.Xml.Serialization;

namespace Ellavan.ADA.ActiveDirectory
{
  public class SitUploaderSettings
  {
    public const int UploaderThreadPriorityIntDefault = 1;
    /// <summary>
    /// Starts at the same value as UploaderThreadPriorityIntDefault, so a freshly constructed
    /// instance carries the default.
    /// </summary>
    private int _uploaderThreadPriorityInt = 1;

    public SitUploaderSettings()
    {
    }

    public int UploaderThreadPriorityInt
    {
      get
      {
        return this._uploaderThreadPriorityInt;
      }
      set
      {
        this._uploaderThreadPriorityInt = value;
      }
    }

    /// <summary>
    /// Excluded from XML, so only the integer form is persisted. The enum is derived on each read
    /// via EnumExtensions.Parse, with BelowNormal passed as the default.
    /// </summary>
    [XmlIgnore]
    public System.Threading.ThreadPriority UploaderThreadPriority
    {
      get
      {
        return EnumExtensions.Parse(this.UploaderThreadPriorityInt, System.Threading.ThreadPriority.BelowNormal);
      }
    }

    public override string ToString()
    {
      // Prints the integer followed by a comma; a value of 1 gives "1,".
      return string.Format("{0},", (object) this.UploaderThreadPriorityInt);
    }
  }

  public class SitUploaderSettingsManager
  {
    /// <summary>
    /// The file storage is wrapped in a synchronized storage identified by a fixed key string. Load
    /// and Save both use this one instance.
    /// </summary>
    private readonly ISettingsStorage<SitUploaderSettings> _storageManager = (ISettingsStorage<SitUploaderSettings>) new SynchronizedSettingsFileStorage<SitUploaderSettings>((ISettingsStorage<SitUploaderSettings>) new SettingsFileStorage<SitUploaderSettings>(), "a3324e0b-3ff1-48a5-8840-7a0ad2ee8418");
    private readonly string _filename;

    public SitUploaderSettingsManager(string directory)
    {
      this._filename = Path.Combine(directory, "ActiveDirectory.SitUploaderSettings.xml");
    }

    public SitUploaderSettings Load()
    {
      SitUploaderSettings settings;
      // When the file cannot be loaded, defaults are created and saved, so a later Load finds the
      // file.
      if (!this._storageManager.TryLoad(this._filename, out settings))
      {
        settings = new SitUploaderSettings();
        this.Save(settings);
      }
      return settings;
    }

    public void Save(SitUploaderSettings settings)
    {
      this._storageManager.Save(this._filename, settings);
    }
  }
}
