using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Ellavan.Common.Powershell;

namespace Ellavan.ADA.ExchangeServer.PowershellGuidPaginator
{
    /// <summary>
    /// Runs one cmdlet for a slice of the GUID range: the added parameters, a Filter that bounds
    /// the GUID property to the slice (joined with the filter expression, when set) and a
    /// ResultSize.
    /// </summary>
    public class PowershellPageQuery
    {
        private readonly IPowershellConnection connection;
        private readonly string cmdletName;
        private readonly string guidProperty;
        private readonly List<PowershellCommandParameter> parameters = new List<PowershellCommandParameter>();
        private string filterExpression = string.Empty;

        public PowershellPageQuery(IPowershellConnection connection, string cmdletName, string guidProperty)
        {
            this.connection = connection;
            this.cmdletName = cmdletName;
            this.guidProperty = guidProperty;
        }

        public void AddCmdletParam(PowershellCommandParameter param)
        {
            this.parameters.Add(param);
        }

        public void SetFilterExpression(string expr)
        {
            this.filterExpression = expr;
        }

        /// <summary>
        /// An open end of the slice (the lowest or the highest GUID) gets no bound.
        /// </summary>
        public string BuildFilter(PowershellGuidBounds bounds)
        {
            var parts = new List<string>();
            if (!bounds.IsLeftLowerBound())
            {
                parts.Add("(" + guidProperty + " -ge '" + bounds.GetLeftBound() + "')");
            }
            if (!bounds.IsRightHigher())
            {
                parts.Add("(" + guidProperty + " -lt '" + bounds.GetRightBound() + "')");
            }
            if (!string.IsNullOrEmpty(filterExpression))
            {
                parts.Add("(" + filterExpression + ")");
            }
            return string.Join(" -and ", parts);
        }

        public List<PSObject> GetObjects(PowershellGuidBounds bounds, uint resultSize)
        {
            using (IPowershellCommand command = connection.CreateCommand())
            {
                command.CommandText = cmdletName;
                foreach (var param in parameters)
                {
                    command.Parameters.Add(param);
                }
                string filter = BuildFilter(bounds);
                if (filter.Length > 0)
                {
                    command.Parameters.Add(new PowershellCommandParameter("Filter", filter));
                }
                command.Parameters.Add(new PowershellCommandParameter("ResultSize", resultSize));
                return command.Execute().ToList();
            }
        }
    }
}
