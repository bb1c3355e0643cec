// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176, 177): the
// result flags a VMA collector returns as its exit code, and their helpers.
using System;
using System.Linq;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Flags: a run's outcome is the OR of what happened. Completed (Ok) is no flag at all.
    /// </summary>
    [Flags]
    public enum CollectResult
    {
        Completed = 0,
        Ok = Completed,
        Warning = 1,
        Error = 2,
        Canceled = 4,
        Cancelled = Canceled,
        Terminated = Canceled,
        LoadFullConfigurationFail = 8,
        InitialDataCollected = 16,
        MoNewlyRegistered = InitialDataCollected,
        ApiNotAvailable = 32,
        WrongAgent = ApiNotAvailable,
        Failed = 64,
        RuntimeError = Failed,
        NoErrorButNotDone = 128,
    }

    public static class EnumHelper
    {
        private static readonly int AllFlags = Enum.GetValues(typeof(CollectResult)).Cast<int>().Aggregate(0, (a, v) => a | v);

        /// <summary>True when the value holds no bit outside the defined flags.</summary>
        public static bool HasMask(CollectResult value)
        {
            return ((int)value & ~AllFlags) == 0;
        }

        /// <summary>The set flags by name and the value as a number, e.g. "Warning, Error (3)".</summary>
        public static string DetailedInfo(this CollectResult value)
        {
            return $"{value} ({(int)value})";
        }
    }
}
