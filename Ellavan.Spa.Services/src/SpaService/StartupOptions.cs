/*
 * Turns command-line arguments into an instance name and a flag that says whether to run as a
 * console.
 */
using System;

namespace Ellavan.Spa.Services.SpaService
{
    internal class StartupOptions
    {
        private bool _isConsole;
        private string _instanceName;

        private StartupOptions(bool isConsole, string instanceName)
        {
            this._isConsole = isConsole;
            this._instanceName = instanceName;
        }

        public bool IsConsole
        {
            get { return _isConsole; }
        }
        
        public string InstanceName
        {
            get { return _instanceName; }
        }

        /// <summary>
        /// ["X"] gives a service run of instance X, and ["X","true"] gives a console run. Arguments
        /// after the second are ignored. A second argument that is not "true" or "false" makes
        /// bool.Parse throw a FormatException. An empty array throws an ArgumentException.
        /// </summary>
        public static StartupOptions Parse(string[] args)
        {
            if (args.Length == 0)
            {
                throw new ArgumentException(Ellavan.Spa.Common.Core.Properties.Resources.InvalidStartupParameters, @"args");
            }

            if (args.Length == 1)
            {
                return new StartupOptions(isConsole: false, instanceName: args[0]);
            }
            
            return new StartupOptions(isConsole: bool.Parse(args[1]), instanceName: args[0]);
        }
    }
}
