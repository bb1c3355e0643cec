/*
 * Turns each status report into one log line, with the level set by outcome: successes go to
 * Debug, warnings to Warn and failures to Error. Common reports carry only a step name. Container
 * reports add a Guid and item reports add a HostItemKey, and either is written first in brackets.
 * Warning and failure lines add the exception's text after a line break.
 */
using Common.Logging;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using System;

namespace Ellavan.Spa.Common.Sit.Task.Status
{
    internal class LoggerStatusRegistrator       : IStatusRegistrator
    {
        readonly ILog                                    _logger; 

        public LoggerStatusRegistrator(ILog x) 
        { 
            _logger = Throw.IfNullElseReturn( x, nameof(x) );
        }

        public void AddCommonSucceeded(String               x             )
        {
            _logger.Debug( $"[{ x }] [Succeeded]" );
        }
        public void AddCommonWarning  (String               x, Exception y)
        {
            // Joining a string to an Exception with + calls its ToString, so the message and stack
            // trace start on the next line; a null exception adds nothing after the break.
            _logger.Warn ( $"[{ x }] [Warning]"    + Environment.NewLine + y );
        }
        public void AddCommonFailed   (String               x, Exception y)
        {
            _logger.Error( $"[{ x }] [Failed]"     + Environment.NewLine + y );
        }

        public void AddContainerSucceeded(String x, Guid       y             )
        {
            // For example, step "Load" on a container logs the Guid in its default hyphenated
            // form, then the name: "[<guid>] [Load] [Succeeded]".
            _logger.Debug( $"[{ y }] [{ x }] [Succeeded]" );
        }
        public void AddContainerWarning  (String x, Guid       y, Exception z)
        {
            _logger.Warn ( $"[{ y }] [{ x }] [Warning]"    + Environment.NewLine + z );
        }
        public void AddContainerFailed   (String x, Guid       y, Exception z)
        {
            _logger.Error( $"[{ y }] [{ x }] [Failed]"     + Environment.NewLine + z );
        }

        public void AddItemSucceeded     (String x, HostItemKey y             )
        {
            _logger.Debug( $"[{ y }] [{ x }] [Succeeded]" );
        }
        public void AddItemWarning       (String x, HostItemKey y, Exception z)
        {
            _logger.Warn ( $"[{ y }] [{ x }] [Warning]"    + Environment.NewLine + z );
        }
        public void AddItemFailed        (String x, HostItemKey y, Exception z)
        {
            _logger.Error( $"[{ y }] [{ x }] [Failed]"     + Environment.NewLine + z );
        }
    }
}
