/*
 * Describes one report output option: a display name, an extension and a rendering format.
 * ToString returns the name, so list displays show the name. Equality uses all three fields, while
 * sorting uses only the name.
 */
using System;

namespace EllaVan.SQLReportViewer.Subscription
{
    public class AvailableReportExtension : IComparable
    {
        private string m_extension;
        private string m_name;
        /// <summary>
        /// Starts as an empty string, while Name and Extension start as null.
        /// </summary>
        private string m_renderingExtensionFormat = string.Empty;

        public AvailableReportExtension()
        {
        }
        public string Name
        {
            get
            {
                return this.m_name;
            }
            set
            {
                this.m_name = value;
            }
        }

        public string Extension
        {
            get
            {
                return this.m_extension;
            }
            set
            {
                this.m_extension = value;
            }
        }

        public string RenderingExtensionFormat
        {
            get
            {
                return this.m_renderingExtensionFormat;
            }
            set
            {
                this.m_renderingExtensionFormat = value;
            }
        }

        public override string ToString()
        {
            return this.m_name;
        }

        public override bool Equals(object obj)
        {
            if (obj is AvailableReportExtension)
            {
                AvailableReportExtension ext = (AvailableReportExtension)obj;
                return Name == ext.Name && Extension == ext.Extension && RenderingExtensionFormat == ext.RenderingExtensionFormat;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Hashing only the name and extension is consistent with Equals, because equal objects
            // share both. It throws if either value is null.
            return this.Name.GetHashCode() ^ this.Extension.GetHashCode();
        }

        public int CompareTo(object obj)
        {
            if (obj is AvailableReportExtension)
            {
                AvailableReportExtension myobj = (AvailableReportExtension)obj;
                // Ordering ignores the extension and format, so two objects can compare as 0
                // without being Equal.
                return Name.CompareTo(myobj.Name);
            }

            throw new ArgumentException("object is not a AvailableReportExtension");

        }
    }
}
