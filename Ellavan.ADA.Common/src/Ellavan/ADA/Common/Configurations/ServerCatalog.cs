/*
 * Holds the identity of one server (name, version, organization and domain) and can build it from
 * a single text line of a snapshot. GetServerFromSnapshotLine unescapes the line, cuts each field
 * out between marker strings held as resource strings, validates the result and returns null
 * instead of throwing on any failure. The remaining members format the stored fields into
 * qualified names or a display string, or copy the object.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common.Configurations
{
    [Serializable]
    public class ServerCatalog
    {
        #region fields

        private string name;

        private string version;

        private string organization;

        private string domain;

        private string netbiosname;

        /// <summary>
        /// Not set by the constructor or the line parser; it stays null until assigned through
        /// OriginalVersion.
        /// </summary>
        private string originalVersion;

        #endregion

        #region constructors

        public ServerCatalog(string name, string version, string organization, string domain)
        {
            this.name = name;
            this.version = version;
            this.organization = organization;
            this.domain = domain;
        }

        #endregion

        #region properties

        public string OriginalVersion
        {
            get { return this.originalVersion; }
            set { this.originalVersion = value; }
        }

        public string NetBiosName
        {
            get { return this.netbiosname; }
            set { this.netbiosname = value; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public string Version
        {
            get { return this.version; }
            set { this.version = value; }
        }

        public string Organization
        {
            get { return this.organization; }
            set { this.organization = value; }
        }

        public string Domain
        {
            get { return this.domain; }
            set { this.domain = value; }
        }

        /// <summary>
        /// Lower-cases name and domain and places them into a resource-held format string; both
        /// fields must be non-null when this is read.
        /// </summary>
        public string ServerFQDN
        {
            get
            {
                return String.Format(ResourceStrings.GetString(-1402998659), this.name.ToLower(), this.domain.ToLower());
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// MemberwiseClone gives a shallow copy, and since every field is an immutable string,
        /// changing a property on the copy leaves the original unchanged.
        /// </summary>
        public ServerCatalog FullClone()
        {
            return Clone(this);
        }

        #region private Methods
        
        private ServerCatalog Clone(ServerCatalog original)
        {
            return (ServerCatalog)original.MemberwiseClone();
        }

        #endregion

        #region public Methods

        public override string ToString()
        {
            return name + ResourceStrings.GetString(-1403054323) + version + ResourceStrings.GetString(-1403054310) + organization + ResourceStrings.GetString(-1403054300) + domain;
        }

        /// <summary>
        /// Returns null when the line is null or lacks either of the two required markers, and also
        /// when any step inside the try block throws, for example a Substring given a negative
        /// length because no terminator follows the first marker.
        /// </summary>
        public static ServerCatalog GetServerFromSnapshotLine(string line)
        {
            ServerCatalog sc = null;


            if (line != null)
            {
                string domain = String.Empty, version = String.Empty, organization = String.Empty, name = String.Empty;
                string s0 = ResourceStrings.GetString(-1403031867), s1 = ResourceStrings.GetString(-1403031855), s2 = ResourceStrings.GetString(-1403031820), s3 = ResourceStrings.GetString(-1403031991), s4 = ResourceStrings.GetString(-1403055161), s5 = ResourceStrings.GetString(-1403032042), s6 = ResourceStrings.GetString(-1403032029);
                if (line.IndexOf(s2) > -1)
                {
                    int offset0 = line.IndexOf(s0);
                    if (offset0 > -1)
                    {

                        try
                        {
                            // Unescaping runs inside the try, so anything it throws also ends in a
                            // null result.
                            string tmp = CharacterEscaper.UnescapeString(line);
                            line = tmp;

                            // Fields are extracted only when the segment from the first marker up
                            // to the next terminator contains the s1 marker; otherwise name stays
                            // empty, the check below throws and the method returns null.
                            if (line.Substring(offset0, line.IndexOf(ResourceStrings.GetString(-1403022565), offset0 + 1) - offset0).IndexOf(s1) > -1)
                            {
                                #region Name

                                string sAfter = s3;
                                int nStart = line.IndexOf(sAfter);
                                int nEnd = line.IndexOf(ResourceStrings.GetString(-1403022565), nStart + 1);

                                if (nStart > -1)
                                {
                                    if (nEnd > -1)
                                    {
                                        // Takes the text between the end of the s3 marker and the
                                        // next terminator; a marker at 10 with length 5 and a
                                        // terminator at 19 give the 4 characters starting at index
                                        // 15.
                                        name = line.Substring(nStart + sAfter.Length, nEnd - (nStart + sAfter.Length));
                                    }
                                }

                                #endregion Name

                                #region Netbios Name

                                sAfter = s4;
                                int nNetbiosStart = line.IndexOf(sAfter);
                                nEnd = line.IndexOf(ResourceStrings.GetString(-1403022565), nNetbiosStart + 1);
                                int nNetbiosNameEndWithLogonServer = line.IndexOf(ResourceStrings.GetString(-1403015303), nNetbiosStart + 1);

                                // Chooses the earlier of the two end positions, ignoring one that
                                // is missing: terminator at 40 and other marker at 30 give 30;
                                // terminator at 40 and no other marker keep 40; with no terminator
                                // the other marker is taken, which may itself be -1.
                                nEnd = (nEnd != -1 && (nEnd < nNetbiosNameEndWithLogonServer || nNetbiosNameEndWithLogonServer == -1)) ? nEnd : nNetbiosNameEndWithLogonServer;

                                if (nNetbiosStart > -1 && nEnd > -1)
                                {
                                    domain = line.Substring(nNetbiosStart + sAfter.Length, nEnd - (nNetbiosStart + sAfter.Length));

                                    // The extracted text starts with the server name plus one
                                    // separator character, which are cut off: for name "SRV1" and
                                    // text "SRV1.corp.example" five characters go and
                                    // "corp.example" remains. Text not longer than the name is
                                    // kept as is and only logged.
                                    if (domain.Length > name.Length)
                                    {
                                        domain = domain.Remove(0, name.Length +1);
                                    }
                                    else
                                    {
                                        Trace.TraceWarning(ResourceStrings.GetString(-1403054193) + name + ResourceStrings.GetString(-1403031974) + domain);
                                    }
                                }
                                #endregion Netbios Name

                                #region Version

                                sAfter = s5;
                                int nVersionStart = line.IndexOf(sAfter);
                                nEnd = line.IndexOf(ResourceStrings.GetString(-1403022565), nVersionStart + 1);

                                if (nVersionStart > -1 && nEnd > -1)
                                {
                                    version = line.Substring(nVersionStart + sAfter.Length, nEnd - (nVersionStart + sAfter.Length));
                                    // Removes a resource-held fragment, trims, then drops
                                    // everything from the first '(' on, so "6.1 (7601)" becomes
                                    // "6.1".
                                    version = version.Replace(ResourceStrings.GetString(-1403054580), string.Empty).Trim();
                                    var idx = version.IndexOf('(');
                                    if(idx > -1)
                                    {
                                        version = version.Remove(idx).Trim();
                                    }
                                }
                                #endregion Version

                                #region Organization

                                sAfter = s6;
                                int nOrganizationStart = line.IndexOf(sAfter);
                                // Organization ends at a different marker from the other fields.
                                nEnd = line.IndexOf(ResourceStrings.GetString(-1403031609), nOrganizationStart + 1);

                                if (nOrganizationStart > -1 && nEnd > -1)
                                {
                                    organization = line.Substring(nOrganizationStart + sAfter.Length, nEnd - (nOrganizationStart + sAfter.Length));
                                }
                                #endregion Organization
                            }

                            Trace.TraceInformation(ResourceStrings.GetString(-1403031590) + name + ResourceStrings.GetString(-1403055425) + version + ResourceStrings.GetString(-1403055537) + organization + ResourceStrings.GetString(-1403055528) + domain);
                            // An empty name is the only fatal case; the exception is caught below,
                            // so the caller receives null.
                            if (name.Length == 0)
                                throw new Exception(ResourceStrings.GetString(-1403031563));

                            // A missing version, organization or domain only logs a warning; the
                            // object is still built with empty strings for them.
                            if (version.Length == 0 || organization.Length == 0 || domain.Length == 0)
                                Trace.TraceWarning(ResourceStrings.GetString(-1403031638)+ Environment.NewLine + line);
                            // A domain without any dot is logged and cleared, so
                            // GetServerCatalogFQDN then returns the bare name.
                            if (domain.IndexOf('.') == -1)
                            {
                                Trace.TraceWarning(ResourceStrings.GetString(-1403054193) + name + ResourceStrings.GetString(-1403031713) + domain + Environment.NewLine + line);
                                domain = string.Empty;
                            }

                            sc = new ServerCatalog(name, version, organization, domain);
                        }
                        catch (Exception ex)
                        {
                            sc = null;
                            Trace.TraceInformation(ResourceStrings.GetString(-1403031681) + line);
                            Trace.TraceWarning(ResourceStrings.GetString(-1403031693) + ex.ToString());
                        }

                    }
                }
            }

            return sc;
        }


        /// <summary>
        /// Upper-cases both parts and joins them with a resource-held separator; with an empty
        /// domain only the upper-cased name is returned, so "srv1" gives "SRV1". Domain must not be
        /// null.
        /// </summary>
        public static string GetServerCatalogFQDN(ServerCatalog sc)
        {
            return (sc.Domain.Length > 0) ? sc.Name.ToUpper() + ResourceStrings.GetString(-1403015943) + sc.Domain.ToUpper() : sc.Name.ToUpper();
        }
    }

    #endregion

    #endregion
    
}
