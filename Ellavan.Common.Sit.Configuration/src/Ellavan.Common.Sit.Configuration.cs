/*
 * Holds a value-comparable settings object and a generic parser that converts an input into a
 * configuration value, keeps the latest outcome and logs it only when it differs from the last
 * logged one. Each Parse call replaces the stored ParseResult with either a converted value or the
 * exception that stopped it. Get then returns that value or rethrows the stored failure. Change
 * detection relies on TOut's Equals, so CommonConfiguration's value equality decides whether a
 * reparse is logged.
 */
using Ellavan.Common.Sit.Configuration.ConfigurationParser;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.CpuThrottling;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Tracer;
using System;

namespace Ellavan.Common.Sit.Configuration
{
    public class CommonConfiguration
    {
        private readonly int maximumCollectedItems;
        private readonly CpuThrottlingSettings cpuThrottlingSettings;

        public CommonConfiguration(int maximumCollectedItems, CpuThrottlingSettings cpuThrottlingSettings)
        {
            this.maximumCollectedItems = maximumCollectedItems;
            this.cpuThrottlingSettings = cpuThrottlingSettings;
        }

        public int MaximumCollectedItems
        {
            get { return maximumCollectedItems; }
        }

        public CpuThrottlingSettings CpuThrottlingSettings
        {
            get { return cpuThrottlingSettings; }
        }

        public override bool Equals(object obj)
        {
            CommonConfiguration commonConfiguration = obj as CommonConfiguration;
            // Two configurations are equal only when their item counts match and the settings' own
            // Equals agrees.
            if ((commonConfiguration != null) && MaximumCollectedItems == commonConfiguration.MaximumCollectedItems)
            {
                return (CpuThrottlingSettings.Equals(commonConfiguration.CpuThrottlingSettings));
            }

            return false;
        }

        public override int GetHashCode()
        {
            // For example, 10 items gives 3970, which is XORed with the settings hash; null
            // settings contribute 0.
            int hashCode = (MaximumCollectedItems * 397);
            return hashCode ^ (CpuThrottlingSettings == null ? 0 : CpuThrottlingSettings.GetHashCode());
        }
    }
}
namespace Ellavan.Common.Sit.Configuration.ConfigurationParser
{
    public class ConfigurationParser<TIn, TOut> : IConfigParser<TIn, TOut>, IProvider<TOut>
    {

        private readonly IConverter<TIn, TOut> converter;
        /// <summary>
        /// Parse always builds a fresh ParseResult and swaps this reference. A Get on another
        /// thread therefore sees one whole result, never one being filled in.
        /// </summary>
        protected volatile ParseResult<TOut> parseResult = default(ParseResult<TOut>);
        /// <summary>
        /// Holds the last logged result. It starts as an empty ParseResult, so the first non-null
        /// value counts as a change.
        /// </summary>
        protected volatile ParseResult<TOut> oldResult;
        protected readonly ITracer tracer;

        public ConfigurationParser(IConverter<TIn, TOut> converter, ITracer tracer)
        {
            this.converter = converter;
            this.tracer = tracer;
            oldResult = new ParseResult<TOut>();
        }

        public void SetException(Exception ex)
        {
            parseResult.InnerException = ex;
            tracer.Error(ex.Message);
        }

        public void Parse(TIn instance)
        {
            ParseResult<TOut> newResult = new ParseResult<TOut>();
            try
            {
                newResult.Result = converter.Convert(instance);

                TOut result = newResult.Result;
                // A null conversion is sent into the catch path, so it is stored as a failure like
                // a converter exception.
                Throw.IfNull(result, "parseResult.Result");
                parseResult = newResult;

                // An unchanged result skips logging and leaves oldResult as it was.
                if (!IsConfigurationChanged())
                    return;
                TraceResults();

                oldResult = parseResult;
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates and leaves the previous parseResult in place.
                throw;
            }
            catch (Exception ex)
            {
                newResult.InnerException = ex;
                // A failure replaces the last good value, so Get throws until a later Parse
                // succeeds.
                parseResult = newResult;
                SetException(ex);
            }
        }

        protected virtual bool IsConfigurationChanged()
        {
            if (parseResult.Result != null)
            {
                // With no earlier value, or a previous value that is not Equal to the new one,
                // this reports a change.
                return (oldResult == null || oldResult.Result == null) || !oldResult.Result.Equals((object)parseResult.Result);
            }

            return false;
        }

        protected virtual void TraceResults()
        {
            string msg = (object)parseResult.Result as string;
            // A string result is logged as-is; any other type is described through its public
            // properties.
            msg = msg ?? ReflectionLogger.GetObjectPublicPropertiesDescription(parseResult.Result, parseResult.Result.GetType());

            tracer.Info("Parse result:" + Environment.NewLine + msg);
        }

        public TOut Get()
        {
            if (parseResult.InnerException != null)
            {
                // Wraps the stored exception, keeping its message and the original as the inner
                // exception.
                throw new Exception(parseResult.InnerException.Message, parseResult.InnerException);
            }

            return parseResult.Result;
        }
    }


    /// <summary>
    /// Carries either a converted value or the exception that prevented it.
    /// </summary>
    public class ParseResult<TOut>
    {
        private TOut result;
        private Exception ex;

        public TOut Result
        {
            get { return result; }
            set { result = value; }
        }

        public Exception InnerException
        {
            get { return ex; }
            set { ex = value; }
        }
    }
}
