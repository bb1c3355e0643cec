/*
 * Loads a settings object of type T from an XML file shared by several modules. For each public
 * property it finds the matching child of the root element, then inside it an element named after
 * the module (by default the last dot-separated part of the executable name) or else
 * CommonSettings, and converts that element's text to the property type. Creating and reading the
 * file both happen inside a SingleInstance scope named by GetLockName. Any failure while reading
 * yields the supplied default object, never a partly filled one.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

using Ellavan.Common.Services.Threading;

namespace Ellavan.Common.Services.Configuration.ModuleSettings
{
    public partial class ModuleSettingsReader
    {
        public static T ReadModuleConfig<T>(string file) where T : new()
        {
            return ReadModuleConfig<T>(file, GetModuleNameFromAppName());
        }

        public static T ReadModuleConfig<T>(string file, T defaultValue) where T : new()
        {
            return ReadModuleConfig(file, GetModuleNameFromAppName(), defaultValue);
        }

        public static void CreateIfNotExists(string file, string xmlContent)
        {
            // When the file already exists no lock is taken.
            if (!File.Exists(file))
            {
                using (var single = new SingleInstance(GetLockName(file)))
                {
                    single.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
                    // Checked again now that the lock is held, since another process may have
                    // written the file while this one waited.
                    if (!File.Exists(file))
                    {
                        // create directory
                        string directory = Path.GetDirectoryName(file);
                        // Path.GetDirectoryName gives an empty string for a bare name such as
                        // module.xml, and the file is then written relative to the current
                        // directory.
                        if (!string.IsNullOrEmpty(directory))
                        {
                            if (!Directory.Exists(directory))
                            {
                                Directory.CreateDirectory(directory);
                            }
                        }

                        // write default config file
                        File.WriteAllText(file, xmlContent);
                    }
                }
            }
        }

        /// <summary>
        /// Lock name is built from the parent folder name and file name with spaces removed, so
        /// every process reading the same file shares one Global mutex name. For C:\Data\My
        /// App\module.xml it gives Global\Ellavan.Config.File.MyApp.module.
        /// </summary>
        private static string GetLockName(string filePath)
        {
            // GetFileNameWithoutExtension on the directory yields its last segment minus anything
            // after a final dot, so a folder named My.App contributes only My.
            return "Global\\Ellavan.Config.File." +
                    Path.GetFileNameWithoutExtension(Path.GetDirectoryName(filePath))
                        .Replace(" ", string.Empty) +
                    "." +
                    Path.GetFileNameWithoutExtension(filePath)
                        .Replace(" ", string.Empty);
        }

        public static T ReadModuleConfig<T>(string file, string moduleName) where T : new()
        {
            return ReadModuleConfig(file, moduleName, new T());
        }

        public static T ReadModuleConfig<T>(string file, string moduleName, T defaultReturnValue) where T : new()
        {
            T result;
            try
            {
                // Every public property is written below; one without a setter makes SetValue
                // throw, which ends in the catch block with the default object.
                var properties = typeof(T).GetProperties();
                var config = new XmlDocument();
                using (var single = new SingleInstance(GetLockName(file)))
                {
                    single.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
                    Trace.TraceInformation("Loading configuration from {0}", file);
                    // FileMode.Open throws when the file is missing, which also leads to the
                    // default object; FileShare.Read lets other readers open the file at the same
                    // time.
                    using (Stream configStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        config.Load(configStream);
                    }
                }

                // Values go into a new instance, so defaultReturnValue is not changed on this
                // path.
                result = new T();
                foreach (var property in properties)
                {
                    var value = GetValue(config.DocumentElement, property, moduleName, defaultReturnValue);
                    // Convert.ChangeType turns the element text into the property type, e.g. "10"
                    // into 10 for an int property; text that cannot be converted, or null for a
                    // value-type property, throws and the whole result falls back to
                    // defaultReturnValue.
                    property.SetValue(result, Convert.ChangeType(value, property.PropertyType), BindingFlags.Public, null, null, CultureInfo.CurrentCulture);
                }

                Trace.TraceInformation("Loaded configuration for module {0}: {1}", moduleName, result);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Unable to load configuration with error: " + ex);
                // The caller's default instance itself is returned, not a copy.
                result = defaultReturnValue;
            }

            return result;
        }

        /// <summary>
        /// Takes the last dot-separated part of the executable name; for Ellavan.Agent.Indexer.exe
        /// the module name is Indexer.
        /// </summary>
        private static string GetModuleNameFromAppName()
        {
            var address = Process.GetCurrentProcess().MainModule.FileName;
            var names = Path.GetFileNameWithoutExtension(address).Split('.');
            if (names.Length == 0)
            {
                return null;
            }
            // A name without dots, such as Indexer.exe, is returned whole as Indexer.
            return names[names.Length - 1];
        }

        /// <summary>
        /// Resolves one property's raw value: the module element wins over CommonSettings, and if
        /// the property element is missing, or both of those are, the property's already typed
        /// value on defaultValue is returned.
        /// </summary>
        private static object GetValue<T>(XmlNode parentNode, PropertyInfo property, string moduleName, T defaultValue)
        {
            const string defaultSection = "CommonSettings";
            var name = GetPropertyName(property);
            var propertySection = GetNode(parentNode, name);
            if (propertySection == null)
            {
                return property.GetValue(defaultValue, BindingFlags.Public, null, null, CultureInfo.CurrentCulture);
            }

            var valueNode = GetNode(propertySection, moduleName);
            if (valueNode == null)
            {
                valueNode = GetNode(propertySection, defaultSection);
                if (valueNode == null)
                {
                    return property.GetValue(defaultValue, BindingFlags.Public, null, null, CultureInfo.CurrentCulture);
                }
            }

            if (valueNode == null)
            {
                return null;
            }
            // Value of the last child node, which is the text for <Indexer>10</Indexer>; an empty
            // element gives null.
            return valueNode.LastChild?.Value;
        }

        /// <summary>
        /// Builds an element with no namespace under parent, adding a text child only when value is
        /// non-null, and returns the new element.
        /// </summary>
        private static XmlNode CreateNodeWithValue(XmlNode parent, string name, object value)
        {
            var node = parent.OwnerDocument.CreateNode(XmlNodeType.Element, name, string.Empty);

            if (value != null)
            {
                var innerNode = parent.OwnerDocument.CreateNode(XmlNodeType.Text, name, string.Empty);
                innerNode.Value = value.ToString();
                node.AppendChild(innerNode);
            }

            parent.AppendChild(node);

            return node;
        }

        /// <summary>
        /// Returns the first direct child whose name matches ignoring case, or null; later
        /// duplicates are never seen.
        /// </summary>
        private static XmlNode GetNode(XmlNode parent, string propertyName)
        {
            XmlNode property = null;
            for (var i = 0; i < parent.ChildNodes.Count; i++)
            {
                var prop = parent.ChildNodes[i];
                if (string.Compare(prop.Name, propertyName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    property = prop;
                    break;
                }
            }

            return property;
        }
    }
}
