/*
 * Aggregate exception for failed PowerShell command runs. Its message is a resource template
 * filled with every inner message, each followed by Environment.NewLine; for inner messages "A"
 * and "B" the argument is "A", newline, "B", newline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellavan.Common.Powershell.Properties;

namespace Ellavan.Common.Powershell
{
    public class PowershellCommandException : AggregateException
    {
        public PowershellCommandException(IEnumerable<Exception> errors) : base(GetMessage(errors), errors)
        {
        }

        private static string GetMessage(IEnumerable<Exception> errors)
        {
            return string.Format(Resources.PowerShellCommandExecutionError,
                errors.Aggregate(string.Empty, (x, y) => x + (y.Message + Environment.NewLine)));
        }

        /// <summary>
        /// Lists the full ToString of each inner exception on its own line, in place of the base
        /// AggregateException text.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var err in InnerExceptions)
            {
                sb.AppendLine(err.ToString());
            }
            return sb.ToString();
        }
    }
}
