// Part of sessioninterfaces, missing from the tree and written from its caller (164 VMware VI3
// provider, which prunes its old sessions): a folder of session files (one XML file per session) read
// into a collection, filtered by property values, and written back; the agents' numbers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace sessioninterfaces
{
    /// <summary>The collecting agents; each number is its session provider's (eSessionProvider).</summary>
    public enum eAgents
    {
        agtVM = 90
    }
}

namespace sessioninterfaces.Sessions
{
    public class SessionCollection<T> : System.Collections.ObjectModel.Collection<T>
    {
    }

    /// <summary>The sessions of one folder: Load reads each *.xml file as a T, Save deletes the files of the sessions taken out of the collection and writes the ones added.</summary>
    public class SessionManager<T> where T : class
    {
        private readonly string folder;
        private readonly Dictionary<T, string> files = new Dictionary<T, string>();

        public SessionManager(string folder)
        {
            this.folder = folder;
        }

        public SessionCollection<T> SessionCollection { get; } = new SessionCollection<T>();

        public void Load()
        {
            SessionCollection.Clear();
            files.Clear();
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(file))
                    {
                        T session = (T)serializer.Deserialize(reader);
                        SessionCollection.Add(session);
                        files[session] = file;
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        public SessionCollection<T> Filter(Session.SessionFilter<T> filter)
        {
            return filter.Filter(SessionCollection);
        }

        public void Save()
        {
            foreach (KeyValuePair<T, string> stored in new List<KeyValuePair<T, string>>(files))
                if (!SessionCollection.Contains(stored.Key))
                {
                    File.Delete(stored.Value);
                    files.Remove(stored.Key);
                }
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            foreach (T session in SessionCollection)
                if (!files.ContainsKey(session))
                {
                    string file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".xml");
                    using (StreamWriter writer = new StreamWriter(file))
                        serializer.Serialize(writer, session);
                    files[session] = file;
                }
        }
    }
}

namespace sessioninterfaces.Session
{
    public class SessionFilter<T> : Filter.ReflectiveFilter<T, Sessions.SessionCollection<T>>
    {
    }
}
