/*
 * Slows down Exchange Online command execution after the service signals throttling, keeping a
 * balance coefficient that scales a sleep to the command's own execution time. ExecutionAction
 * takes one execution's event arguments, loads the stored settings once per instance and looks for
 * an aborted-request warning. It then raises or lowers the coefficient, saves it through
 * ThrottlingSettingsLoader with a fresh timestamp and sleeps on the calling thread. The saved
 * timestamp also turns proportional sleeping on, so the first throttling event only sets the
 * coefficient and later calls apply it.
 */
namespace Ellavan.O365.ExchangeOnline
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    using Ellavan.AuditCore;
    using Ellavan.Auditing.Services.EllavanLogging;
    using Ellavan.Common.Powershell.Exchange;
    using Ellavan.Common.Services.Time;
    using Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers;
    using Ellavan.O365.ExchangeOnlineResources;

    public class ThrottlingManager
    {
        private readonly ThrottlingSettingsLoader settingsLoader;

        /// <summary>
        /// Cached after the first LoadSettings call and changed in place; values written to the
        /// store later from elsewhere are not reread by this instance.
        /// </summary>
        private ThrottlingSettings settings;

        private IConfigServer configServer;

        private readonly string scopeName;

        private readonly ILogger logger;

        /// <summary>
        /// Used when a warning carries no usable refused-connections value; put through the formula
        /// in ExecutionAction it gives a coefficient of exactly 1.
        /// </summary>
        private static readonly TimeSpan DefaultServiceUnavailableSleep = TimeSpan.FromMinutes(30);

        public ThrottlingManager(Guid scopeItemId, string scopeName, ILogger logger)
        {
            // The loader is built with the lazily created config server, so constructing the
            // manager already calls into it, and the loader's constructor also reads common and
            // PowerShell connection settings.
            this.settingsLoader = new ThrottlingSettingsLoader(this.ConfigServer, new Guid(CollectorResources.AuditedSystemGuidString), scopeItemId);
            this.scopeName = scopeName;
            this.logger = logger;
        }

        private IConfigServer ConfigServer
        {
            // Created through ConfigServerFactory on first access and reused afterwards; the
            // constructor makes that first access.
            get { return this.configServer ?? (this.configServer = ConfigServerFactory.GetInstance()); }
        }

        private void LoadSettings()
        {
            // Loads at most once per instance; SaveSettings depends on this having run.
            if (this.settings == null)
            {
                this.settings = this.settingsLoader.Load();
            }
        }

        private void SaveSettings()
        {
            // Each save records the current UTC time; ExecutionAction uses this timestamp both to
            // enter slowdown mode and to space out coefficient decreases.
            this.settings.LastBalanceModification = DateTime.UtcNow;
            this.settingsLoader.Save(this.settings);
        }

        public void ExecutionAction(ExchangeOnlineCommandExecutionEventArgs args)
        {
            try
            {
                this.LoadSettings();

                bool throttled = false;
                string warning = null;
                TimeSpan warningSleep = TimeSpan.Zero;
                // Only the first warning containing the abort phrase counts, and the same text
                // supplies the suspend time.
                foreach (var item in args.Warnings)
                {
                    warning = item;
                    if (!TimeoutExceeded(warning))
                    {
                        continue;
                    }

                    Trace.TraceWarning(warning);
                    throttled = true;
                    warningSleep = GetSuspendTimeFromWarning(warning);
                    break;
                }

                // True once LastBalanceModification is later than
                // DateTimeFunctions.Win32FileTimeMinValue; because SaveSettings stamps the current
                // time, any earlier save switches on proportional slowdown.
                bool neededSlowdown = this.settings.LastBalanceModification > DateTimeFunctions.Win32FileTimeMinValue;

                if (throttled)
                {
                    if (!neededSlowdown)
                    {
                        // First throttling event: the coefficient is the rest of an hour divided
                        // by the suspend time, e.g. 15 minutes gives (60 - 15) / 15 = 3 and the
                        // 30-minute default gives 1. The suspend time is never zero here, so the
                        // division is defined.
                        if (warningSleep < TimeSpan.FromMinutes(60))
                        {
                            this.settings.BalanceCoefficient = (TimeSpan.FromMinutes(60) - warningSleep).TotalMinutes / warningSleep.TotalMinutes;
                        }
                        else
                        {
                            // Suspend times of an hour or more would give a zero or negative
                            // ratio, so a fixed 0.1 is used instead.
                            this.settings.BalanceCoefficient = 0.1;
                        }

                        // Saving stamps the timestamp, so the next call takes the slowdown
                        // branches; the optional InitialTimeout sleep happens only on this first
                        // event.
                        this.SaveSettings();
                        if (this.settings.InitialTimeout > TimeSpan.Zero)
                        {
                            Trace.TraceWarning(string.Format(Properties.Resources.MicroDelayWarning, (int)this.settings.InitialTimeout.TotalMinutes));
                            Thread.Sleep(this.settings.InitialTimeout);
                        }
                    }
                    else
                    {
                        // Repeated throttling raises the coefficient by IncreaseStep percentage
                        // points, e.g. step 5 turns 1.00 into 1.05; rounding to two decimals keeps
                        // repeated additions from drifting.
                        var balanceCoefficient = this.settings.BalanceCoefficient + this.settings.IncreaseStep / 100D;
                        this.settings.BalanceCoefficient = Math.Round(balanceCoefficient, 2);
                        Trace.TraceInformation(@"Increase balance coefficient by {0}, now is {1}", this.settings.IncreaseStep, this.settings.BalanceCoefficient);
                        this.SaveSettings();
                        SleepForBalanceCoefficient(this.settings, args);
                    }
                }
                else 
                {                    
                    if (neededSlowdown)
                    {
                        // Without throttling the coefficient drops by the same step only when the
                        // last change is older than DecreaseCoeffTimeout milliseconds, and it is
                        // clamped at 0. Each decrease saves again and so restarts that wait, while
                        // the proportional sleep below runs on every call.
                        if (this.settings.LastBalanceModification < DateTime.UtcNow.AddMilliseconds(-1 * this.settings.DecreaseCoeffTimeout))
                        {
                            var balanceCoefficient = this.settings.BalanceCoefficient - this.settings.IncreaseStep / 100D;
                            balanceCoefficient = Math.Round(balanceCoefficient, 2);
                            Trace.TraceInformation(@"Decrease balance coefficient by {0}, now is {1}", this.settings.IncreaseStep, balanceCoefficient);
                            this.settings.BalanceCoefficient = balanceCoefficient > 0D ? balanceCoefficient : 0D;
                            this.SaveSettings();
                        }

                        SleepForBalanceCoefficient(this.settings, args);
                    }                    
                }
            }
            catch (Exception exception)
            {
                // Any failure, including loading or saving settings, is only traced and never
                // reaches the caller.
                Trace.TraceWarning(@"ExecutionAction: Unhandled exception by ThrottlingManager: '{0}'", exception);
            }
        }

        private static TimeSpan SleepForBalanceCoefficient(ThrottlingSettings settings, ExchangeOnlineCommandExecutionEventArgs args)
        {
            // The sleep is the execution time times the coefficient, rounded up and capped at
            // MaxDelayTimeMs, e.g. 2,000 ms at 1.05 gives 2,100 ms, and a 1,000 ms cap cuts that
            // to 1,000 ms.
            int millisecondsTimeout = (int)Math.Ceiling(args.ExecutionTime.TotalMilliseconds * settings.BalanceCoefficient);
            Trace.TraceInformation(@"SleepForBalanceCoefficient: MillisecondsTimeout: {0}", millisecondsTimeout);

            millisecondsTimeout = Math.Min(settings.MaxDelayTimeMs, millisecondsTimeout);

            var timeSpan = TimeSpan.FromMilliseconds(millisecondsTimeout);
            Sleep(settings, timeSpan);
            return timeSpan;
        }

        private static void Sleep(ThrottlingSettings settings, TimeSpan sleepTime)
        {
            Trace.TraceInformation(@"Sleep {0} milliseconds...", sleepTime.TotalMilliseconds);
            // Zero or negative durations, such as those from a coefficient clamped to 0, are
            // skipped rather than passed to Thread.Sleep.
            if (sleepTime > TimeSpan.Zero)
            {
                Thread.Sleep(sleepTime);
            }
        }
        
        /// <summary>
        /// Throttling is recognized only by this phrase, matched case-insensitively anywhere in the
        /// warning.
        /// </summary>
        private static bool TimeoutExceeded(string warning)
        {
            var index = warning.IndexOf("The request was aborted: The request was canceled", StringComparison.OrdinalIgnoreCase);
            return index >= 0;
        }
        
        private static TimeSpan GetSuspendTimeFromWarning(string warning)
        {
            var k = warning.IndexOf(@"Connections will be refused for", StringComparison.OrdinalIgnoreCase);
            // The phrase must appear after the first character, and the parsed text runs from it
            // to the end of its line; a warning with no following line break falls through to the
            // default.
            if (k > 0)
            {
                var j = warning.IndexOf(Environment.NewLine, k, StringComparison.OrdinalIgnoreCase);
                if (j > 0)
                {
                    var refusedConnectionsSpan = warning.Substring(k, j - k);
                    var refusedConnectionsParts = refusedConnectionsSpan.Split('/');

                    // That line must split on '/' into exactly three parts, and the middle part is
                    // read as milliseconds, e.g. 'Connections will be refused for …/1500/…' yields
                    // 1,500 ms.
                    if (refusedConnectionsParts.Length == 3)
                    {
                        int milliseconds;
                        if (int.TryParse(refusedConnectionsParts[1], out milliseconds))
                        {
                            // Non-positive values fall back to the default, which keeps the
                            // coefficient formula from dividing by zero.
                            if (milliseconds <= 0)
                            {
                                return DefaultServiceUnavailableSleep;
                            }
                            return TimeSpan.FromMilliseconds(milliseconds);
                        }
                    }
                }
            }

            Trace.TraceWarning(@"Unable to find refused connections in warning");
            return DefaultServiceUnavailableSleep;
        }
    }
}
