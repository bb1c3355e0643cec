/*
 * Scans start-up arguments for the daily, forced and incrementalUpdate keywords, and turns a
 * collection type back into its keyword suffix.
 */
using System;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common
{
    public class AdSummaryArgumentsHelper
    {
        public const string DailyParam = "daily";
        public const string ForcedParam = "forced";
        public const string IncrementalUpdateParam = "incrementalUpdate";

        public static bool TryParse(string[] args,out DataCollectionType dataCollectionType) 
        {
            // Starts at index 1, so the first argument is never a keyword; matching is exact and
            // case-sensitive, and the first hit wins: x forced daily gives Forced.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].Equals(DailyParam))
                {
                    dataCollectionType = DataCollectionType.Daily;
                    return true;
                }

                if (args[i].Equals(ForcedParam))
                {
                    dataCollectionType = DataCollectionType.Forced;
                    return true;
                }
            }
            // With no keyword, the result is RealTime and the return value is false.
            dataCollectionType = DataCollectionType.RealTime;
            return false;
        }

        public static bool IsIncrementalUpdateRequired(string[] args) 
        {
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].Equals(IncrementalUpdateParam))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the keyword with a leading space: Daily gives ' daily', Forced ' forced', and
        /// RealTime an empty string.
        /// </summary>
        public static string GetSuffix(DataCollectionType dataCollectionType) 
        {
            string suffix = String.Empty;
            if (dataCollectionType == DataCollectionType.Daily) 
            {
                suffix += " " + DailyParam;
            }
            if (dataCollectionType == DataCollectionType.Forced)
            {
                suffix += " " + ForcedParam;
            }
            return suffix;
        }
    }
}
