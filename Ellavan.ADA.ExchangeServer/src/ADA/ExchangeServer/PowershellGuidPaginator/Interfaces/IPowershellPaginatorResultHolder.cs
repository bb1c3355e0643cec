namespace Ellavan.ADA.ExchangeServer.PowershellGuidPaginator.Interfaces
{
    using System.Collections.Generic;
    using System.Management.Automation;

    /// <summary>
    /// Defines a <see cref="P:PaginatorManager"/>
    /// Receiver of the Powershell commands output 
    /// </summary>
    public interface IPowershellPaginatorResultHolder
    {
        /// <summary>
        /// Accepts a single PowerShell result 
        /// </summary>
        void PutObject(PSObject obj);

        /// <summary>
        /// Accepts an array of the PowerShell result 
        /// </summary>
        /// <param name="objs">PSObject array of the PowerShell result</param>
        void PutObjects(IEnumerable<PSObject> objs);
    }
}
