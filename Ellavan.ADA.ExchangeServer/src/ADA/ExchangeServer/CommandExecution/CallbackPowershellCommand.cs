/*
 * Wraps another IPowershellCommand and forwards CommandText, IsScript, CommandTimeout and
 * Parameters to it unchanged. After each Execute it hands the returned results to a callback.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Powershell;
using System.Management.Automation;

namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    public class CallbackPowershellCommand : IPowershellCommand, IDisposable
    {
        private IPowershellCommand command;
        private Action<IEnumerable<PSObject>> executionCallback;

        public CallbackPowershellCommand(IPowershellCommand command, Action<IEnumerable<PSObject>> callback)
        {
            this.command = command;
            this.executionCallback = callback;
        }

        public System.Collections.Generic.ICollection<System.Management.Automation.PSObject> Execute()
        {
            var data = this.command.Execute();
            // BeginInvoke starts the callback without waiting and with no completion handler.
            // Execute therefore returns at once, while the callback may still be reading the same
            // collection on another thread.
            this.executionCallback.BeginInvoke(data, null, null);
            return data;
        }

        public string CommandText
        {
            get { return this.command.CommandText; }
            set { this.command.CommandText = value; }
        }

        public bool IsScript
        {
            get { return this.command.IsScript; }
            set { this.command.IsScript = value; }
        }

        public System.TimeSpan CommandTimeout
        {
            get { return this.command.CommandTimeout; }
            set { this.command.CommandTimeout = value; }
        }

        public IList<PowershellCommandParameter> Parameters
        {
            get { return command.Parameters; }
        }

        /// <summary>
        /// Dispose only drops the references; it does not dispose the wrapped command. Any member
        /// used afterwards throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            this.command = null;
            this.executionCallback = null;
        }
    }
}
