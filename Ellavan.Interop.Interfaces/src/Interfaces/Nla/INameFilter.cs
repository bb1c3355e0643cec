using System;
using System.Runtime.InteropServices;

namespace Ellavan.Interop.Interfaces.Nla
{
    /// <summary>
    /// Fixed COM interface ID. Called once per name, and false excludes that name from the result.
    /// </summary>
    [GuidAttribute("CD45F830-91A0-45C3-AF4E-0F60731AF0A0")]
    public interface INameFilter : IDisposable
    {
        /// <summary>
        /// Tests if the specified name (string) passes the filter
        /// </summary>
        /// <param name="name">name to test</param>
        /// <returns>True/False for pass/not pass</returns>
        bool IsPassed(string name);
    }
}
