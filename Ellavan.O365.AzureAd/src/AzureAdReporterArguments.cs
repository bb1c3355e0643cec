/*
 * Values produced by AzureAdReporterArgumentsParser; ScopeItemId stays Guid.Empty and
 * ErrorFileName null when not given.
 */
using System;

namespace Ellavan.O365.AzureAd
{
    public class AzureAdReporterArguments
    {
        public Guid ContainerId { get; set; }
       
        public Guid ScopeItemId { get; set; }
        
        public bool InitialRun { get; set; }
        
        public string ErrorFileName { get; set; }
    }
}
