/*
 * Compares and refreshes version-stamped settings objects against the version of the assembly that
 * holds this code. CheckVersion reports whether a settings object's Major and Minor match that
 * assembly. UpdateSettings builds a fresh copy of a settings object, leaves out member values that
 * a VersionSettingsHistory lists for the file, and stamps the current version onto the copy.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Ellavan.ADA.Common.EllavanLists;
using System.Diagnostics;
using System.IO;

namespace Ellavan.ADA.Common.Settings
{
    public class VersionSettingsManager
    {
        public static bool CheckVersion(VersionSettings currentFileVersion)
        {
            // When both parts are -1 the result is false and the assembly is never read; any other
            // pair is compared through VersionSettings.Equals.
            if (currentFileVersion.Major == -1 && currentFileVersion.Minor == -1)
            {
                return false;
            }

            var versionSetting = new VersionSettings(Assembly.GetExecutingAssembly().GetName().Version.Major, Assembly.GetExecutingAssembly().GetName().Version.Minor);
            return currentFileVersion.Equals(versionSetting);
        }

        public static T UpdateSettings<T>(string xmlFileName, T settings) where T : VersionSettings
        {
            Trace.TraceInformation("VersionSettingsManager.UpdateSettings()");

            var versionSettingsHistory = new VersionSettingsHistory();

            // T needs a public parameterless constructor. Members not copied below keep whatever
            // value that constructor gives them, and this includes members marked XmlIgnore.
            var newSettings = Activator.CreateInstance<T>();

            var publicFields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance).Where(a => a.GetCustomAttributes(false).All(b => b.GetType() != typeof(XmlIgnoreAttribute))).ToList();

            foreach (var publicField in publicFields)
            {
                var value = publicField.GetValue(settings);

                // The history is keyed on the file name without its extension, so "Main.xml" and
                // "Main.config" share entries. A null field value is always copied.
                if (value == null || !versionSettingsHistory.TryFindEqualsValue(Path.GetFileNameWithoutExtension(xmlFileName), publicField.Name, value.ToString()))
                {
                    // For example, with Timeout = 30 in "Main.xml" the lookup is ("Main",
                    // "Timeout", "30"). If the history holds that triple, the copy keeps the
                    // constructor's Timeout instead of 30.
                    publicField.SetValue(newSettings, value);
                }
            }

            var publicEditableProperties =
                typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(a => a.GetCustomAttributes(false).All(b => b.GetType() != typeof(XmlIgnoreAttribute))).ToList();

            foreach (var publicProperty in publicEditableProperties)
            {
                var value = publicProperty.GetValue(settings, null);

                // A property that returns null is always copied. A property without a
                // setter throws at SetValue.
                if (value == null || !versionSettingsHistory.TryFindEqualsValue(Path.GetFileNameWithoutExtension(xmlFileName), publicProperty.Name, value.ToString()))
                {
                    publicProperty.SetValue(newSettings, value, null);
                }
            }

            var version = Assembly.GetExecutingAssembly().GetName().Version;

            // Major and Minor are set last, so any values copied for them above are overwritten.
            newSettings.Major = version.Major;
            newSettings.Minor = version.Minor;

            Trace.TraceInformation("VersionSettingsManager.UpdateSettings() ended");

            return newSettings;
        }
    }
}
