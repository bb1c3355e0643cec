/*
 * Orders execution policies by a fixed rank table, from Restricted lowest up to Undefined highest.
 */
using System.Collections.Generic;

namespace Ellavan.Common.Powershell
{
    using Microsoft.PowerShell;

    public class ExecutionPolicyComparer : IComparer<ExecutionPolicy>
    {
        static Dictionary<ExecutionPolicy, int> priorities = new Dictionary<ExecutionPolicy, int> {
            { ExecutionPolicy.Restricted, 1 },
            { ExecutionPolicy.AllSigned, 2 },
            { ExecutionPolicy.RemoteSigned, 3 },
            { ExecutionPolicy.Unrestricted, 4 }, 
            { ExecutionPolicy.Bypass, 5 }, 
            { ExecutionPolicy.Undefined, 6 }
        };

        /// <summary>
        /// For example, Restricted against Bypass compares 1 with 5 and gives a negative result. A
        /// policy missing from the table throws KeyNotFoundException.
        /// </summary>
        public int Compare(ExecutionPolicy x, ExecutionPolicy y)
        {
            return priorities[x].CompareTo(priorities[y]);
        }
    }
}
