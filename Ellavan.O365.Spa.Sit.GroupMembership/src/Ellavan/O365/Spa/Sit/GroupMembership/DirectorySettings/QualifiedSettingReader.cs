/*
 * Reads one typed setting value. BeginRead starts reading the template's settings, either
 * tenant-wide or for one directory object, and EndRead finds the setting by name and converts its
 * string value. EndRead needs the same QualifiedSetting that was given to BeginRead, because the
 * template is fixed at the start and the name is used only at the end.
 */
using System;
using Common.Logging;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings {
  public class QualifiedSettingReader {
    private readonly DirectorySettingsNormalizedReader setReader;

    public QualifiedSettingReader(ICloudConnection conn, string msGraphUrl, ILog trace) {
      setReader = new DirectorySettingsNormalizedReader(conn, msGraphUrl, trace);
    }


    public IAsyncResult BeginRead(QualifiedSetting qs, AsyncCallback cb, Object state) {
      return setReader.BeginRead(qs.TemplateName, cb, state);
    }

    public IAsyncResult BeginRead(
        String aadObjectId, QualifiedSetting qs, AsyncCallback cb, Object state) {
      return setReader.BeginRead(aadObjectId, qs.TemplateName, cb, state);
    }


    /// <summary>
    /// The first case-insensitive name match wins. For example, a value named "allowtoaddguests"
    /// with value "false" matches AllowToAddGuests and returns boxed false.
    /// </summary>
    public Object EndRead(QualifiedSetting qs, IAsyncResult iar) {
      foreach (SettingValue sv in setReader.EndRead(iar)) {
        if (StringComparer.OrdinalIgnoreCase.Equals(qs.Name, sv.Name)) {
          Object value = qs.ParseValue(sv.Value);
          return value;
        }
      }

      // When no name matches, the exception carries the searched name as its actual value and the
      // template name as its message.
      throw new ArgumentOutOfRangeException(
        "qs.Name", qs.Name, qs.TemplateName);
    }
    
    
    public void Abort(IAsyncResult iar) {
      setReader.Abort(iar);
    }
  }
}
