/*
 * Wraps one PowerShell instance and forwards its properties, events, command-building and invoke
 * methods to it unchanged, so PowershellHelper works against this type. The Add methods return the
 * wrapped PowerShell, not the proxy, so chained calls continue on the inner instance. The proxy
 * owns the instance's runspace: Dispose raises Disposing, then disposes the runspace and the
 * PowerShell object, once.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace Ellavan.Common.Powershell
{
internal sealed class PowershellProxy
{
 /// <summary>
 /// Set only by the constructor; every member reads through it.
 /// </summary>
 private PowerShell powershell;

 /// <summary>
 /// Guards Dispose so repeat calls do nothing.
 /// </summary>
 private bool hasBeenDisposed = false;

 public PSCommand Commands
 {
 get
 {
 return this.powershell.Commands;
 }
 set
 {
 // Replacing the PSCommand drops any commands added before; the TLS helpers do this to start from
 // an empty list.
 this.powershell.Commands = value;
 }
 }

 public Guid InstanceId => this.powershell.InstanceId;

 public PSInvocationStateInfo InvocationStateInfo => this.powershell.InvocationStateInfo;

 public bool IsNested => this.powershell.IsNested;

 public Runspace Runspace
 {
 get
 {
 return this.powershell.Runspace;
 }
 set
 {
 this.powershell.Runspace = value;
 }
 }

 public RunspacePool RunspacePool
 {
 get
 {
 return this.powershell.RunspacePool;
 }
 set
 {
 this.powershell.RunspacePool = value;
 }
 }

 public PSDataStreams Streams => this.powershell.Streams;

 public event EventHandler<PSInvocationStateChangedEventArgs> InvocationStateChanged
 {
 add
 {
 this.powershell.InvocationStateChanged += value;
 }
 remove
 {
 this.powershell.InvocationStateChanged -= value;
 }
 }

 public PowershellProxy(PowerShell instance)
 {
 this.powershell = instance;
 }

 public PowerShell AddArgument(object value)
 {
 return this.powershell.AddArgument(value);
 }

 public PowerShell AddCommand(string cmdlet)
 {
 return this.powershell.AddCommand(cmdlet);
 }

 public PowerShell AddCommand(string cmdlet, bool useLocalScope)
 {
 return this.powershell.AddCommand(cmdlet, useLocalScope);
 }

 public PowerShell AddParameter(string parameterName)
 {
 return this.powershell.AddParameter(parameterName);
 }

 public PowerShell AddParameter(string parameterName, object value)
 {
 return this.powershell.AddParameter(parameterName, value);
 }

 public PowerShell AddParameters(IDictionary parameters)
 {
 return this.powershell.AddParameters(parameters);
 }

 public PowerShell AddParameters(IList parameters)
 {
 return this.powershell.AddParameters(parameters);
 }

 public PowerShell AddScript(string script)
 {
 return this.powershell.AddScript(script);
 }

 public PowerShell AddScript(string script, bool useLocalScope)
 {
 return this.powershell.AddScript(script, useLocalScope);
 }

 public IAsyncResult BeginInvoke()
 {
 return this.powershell.BeginInvoke();
 }

 public IAsyncResult BeginStop(AsyncCallback invocationStateChangedCallback, object state)
 {
 return this.powershell.BeginStop(invocationStateChangedCallback, state);
 }

 /// <summary>
 /// Returns a bare PowerShell, not a proxy; pass it to the constructor to get one.
 /// </summary>
 public static PowerShell Create()
 {
 return PowerShell.Create();
 }

 public PowerShell CreateNestedPowerShell()
 {
 return this.powershell.CreateNestedPowerShell();
 }

 public event EventHandler Disposing;

 public void Dispose()
 {
     if (!this.hasBeenDisposed)
         {
                // The handler is copied to a local before the null check so an unsubscribe on
                // another thread cannot null it between check and call.
                EventHandler disposing = this.Disposing;
                if (disposing != null)
                {
                    disposing(this, EventArgs.Empty);
                }
                // The runspace is disposed along with the PowerShell, so a runspace shared with
                // other instances becomes unusable for them too.
                this.powershell.Runspace.Dispose();
                this.powershell.Dispose();
                this.hasBeenDisposed = true;
         }
 }

 public PSDataCollection<PSObject> EndInvoke(IAsyncResult asyncResult)
 {
 return this.powershell.EndInvoke(asyncResult);
 }

 public void EndStop(IAsyncResult asyncResult)
 {
 this.powershell.EndStop(asyncResult);
 }

 public Collection<PSObject> Invoke()
 {
 return this.powershell.Invoke();
 }

 public Collection<T> Invoke<T>()
 {
 return this.powershell.Invoke<T>();
 }

 public void Stop()
 {
 this.powershell.Stop();
 }
}

}
