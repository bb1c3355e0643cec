/*
 * Holds string values in a three-level tree of dictionaries, going from container name to section
 * ID to key to value, and can save or load the whole tree as XML. Writes go through AddData, which
 * creates any missing level on the way down. Reads and listings return null rather than throwing
 * when a level is absent. SaveToXml and ReadFromXml handle the entire tree at once.
 */
namespace Ellavan.NOMBA.ExchangeWorker
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Ellavan.Common.Services.Collections;

    /// <summary>
    /// Section name conventions
    /// </summary>
    public class SimpleStorage
    {
        /// <summary>
        /// The outer key is the container name, the middle key is the section ID and the inner key
        /// is the attribute name. The tree starts empty and is filled by AddData or replaced by
        /// ReadFromXml.
        /// </summary>
        private SerializableDictionary<string, SerializableDictionary<string, SerializableDictionary<string, string>>> m_containers = new SerializableDictionary<string, SerializableDictionary<string, SerializableDictionary<string, string>>>();
       
        public SimpleStorage()
        {
        }

        /// <summary>
        /// Adds one value to the storage
        /// </summary>
        /// <param name="container">container name</param>
        /// <param name="section">section ID</param>
        /// <param name="key">section attribute name</param>
        /// <param name="value">section attribute value</param>
        public void AddData(string container, string section, string key, string value)
        {
            // The container and section levels are created here when missing, so the write below
            // always finds its section.
            if (this.m_containers.Keys.Contains(container) == false)
            {
                this.m_containers.Add(container, new SerializableDictionary<string, SerializableDictionary<string, string>>());
            }

            SerializableDictionary<string, SerializableDictionary<string, string>> sections = this.m_containers[container];
                        
            if (sections.Keys.Contains(section) == false)
            {
                sections.Add(section, new SerializableDictionary<string, string>());
            }

            
      
            // An existing key is overwritten rather than added twice. For example,
            // AddData("a","s1","k","1") followed by AddData("a","s1","k","2") leaves "2" under k.
            if (sections[section].ContainsKey(key))
            {
                sections[section][key] = value;
            }
            else
            {
                sections[section].Add(key, value);
            }
            
        }

        /// <summary>
        /// Add several values to the storage
        /// </summary>
        public void AddData(string container, string section, SerializableDictionary<string, string> items)
        {
            // Each pair goes through the single-value overload, so existing keys are overwritten.
            // An empty items dictionary creates neither the container nor the section.
            foreach (string key in items.Keys)
            {
                this.AddData(container, section, key, items[key]);
            }
        }

        /// <summary>
        /// Gets the container section contents with key-value dictionary
        /// </summary>
        /// <param name="container">container name</param>
        /// <param name="section">section ID</param>
        public Dictionary<string, string> GetData(string container, string section)
        {
            // Returns the stored section, or null when either the container or the section is
            // unknown.
            if (this.m_containers.Keys.Contains(container))
            {
                SerializableDictionary<string, SerializableDictionary<string, string>> sections = this.m_containers[container];
                if (sections.Keys.Contains(section))
                {
                    return sections[section];
                }
            }
            return null;

        }

        /// <summary>
        /// Gets a section attribute value by the container name, section name and key
        /// </summary>
        public string GetData(string container, string section, string key)
        {
            // Null covers a missing container, a missing section and a missing key alike, and
            // callers cannot tell these cases apart.
            Dictionary<string, string> items = this.GetData(container, section);

            if (items != null)
            {
                if (items.ContainsKey(key))
                {
                    return items[key];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Gets the container 
        /// </summary>
        public bool TryGetSection(string container, out SerializableDictionary<string, SerializableDictionary<string, string>> section)
        {
            // Returns the whole container with all its sections and reports absence through the
            // bool instead of null.
            return this.m_containers.TryGetValue(container, out section);
        }

        public List<string> GetSections()
        {
            // Lists the top-level keys, which are the container names.
            return this.m_containers.Keys.ToList();
        }

        public List<string> GetSectionIDs(string container)
        {
            // An unknown container gives null, not an empty list.
            if (this.m_containers.Keys.Contains(container) == false)
            {
                return null;
            }

            return this.m_containers[container].Keys.ToList();
        }


        public void SaveToXml(string path)
        {

            // The entire tree is serialized in one piece, so the file holds every container,
            // section and key currently stored.
            string xml = EllaVanLib.XmlUtility.Obj2XmlStr<
                SerializableDictionary<string, SerializableDictionary<string, SerializableDictionary<string, string>>>
                    >(this.m_containers);

            bool res = EllaVanLib.XmlUtility.WriteToFile(xml, path);
        }

        public static SimpleStorage ReadFromXml(string path)
        {
            SimpleStorage storage = new SimpleStorage();

            // A missing file gives an empty storage instead of an error. Otherwise the
            // deserialized tree replaces the empty one created by the constructor.
            if (File.Exists(path))
            {
                storage.m_containers = EllaVanLib.XmlUtility.XmlStr2Obj<SerializableDictionary<string, SerializableDictionary<string, SerializableDictionary<string, string>>>>(EllaVanLib.XmlUtility.ReadFromFile(path));
            }
            return storage;
        }



    }
}
