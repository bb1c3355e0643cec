/*
 * Holds an optional lower and upper agent version bound that XML serialization reads and writes as
 * plain strings. The typed Version properties are skipped by the serializer, and the string
 * properties convert to and from them.
 */
using System;
using System.Xml.Serialization;

namespace UAVRServer.AgentInstallation
{
    public class AgentVersionRange
    {
        private Version minVersion;
        private Version maxVersion;

        [XmlIgnore]
        public Version MinVersion
        {
            get { return minVersion; }
            set { minVersion = value; }
        }

        [XmlIgnore]
        public Version MaxVersion
        {
            get { return maxVersion; }
            set { maxVersion = value; }
        }

        /// <summary>
        /// Gives empty output when no bound is set. On input, an empty or missing element leaves
        /// the bound null, and a malformed string makes the Version constructor throw, which fails
        /// deserialization.
        /// </summary>
        [XmlElement("MinVersion")]
        public string MinVersionString
        {
            get
            {
                if (MinVersion == null)
                {
                    return string.Empty;
                }

                return MinVersion.ToString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    MinVersion = new Version(value);
                }
            }
        }

        [XmlElement("MaxVersion")]
        public string MaxVersionString
        {
            get
            {
                if (MaxVersion == null)
                {
                    return string.Empty;
                }

                return MaxVersion.ToString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    MaxVersion = new Version(value);
                }
            }
        }
    }
}
