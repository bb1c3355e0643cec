/*
 * Holds the parts of one PowerShell session: its runspace, pipeline, target server FQDN and a
 * temporary module path. These are plain settable properties with no behaviour of their own. The
 * setters neither check nor dispose the runspace or pipeline they replace.
 */
using System.Management.Automation.Runspaces;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class PowerShellSession
    {
        private Runspace m_SessionRunspace;
        private Pipeline _sessionPipeline;
        private string m_ServerFQDN;
        private string _moduleTempPath;

        public Runspace SessionRunspace
        {
            get { return this.m_SessionRunspace; }
            set { this.m_SessionRunspace = value; }
        }

        public Pipeline SessionPipeline
        {
            get { return this._sessionPipeline; }
            set { this._sessionPipeline = value; }
        }

        public string ServerFQDN
        {
            get { return this.m_ServerFQDN; }
            set { this.m_ServerFQDN = value; }
        }

        public string ModuleTempPath
        {
            get { return this._moduleTempPath; }
            set { this._moduleTempPath = value; }
        }
    }
}
