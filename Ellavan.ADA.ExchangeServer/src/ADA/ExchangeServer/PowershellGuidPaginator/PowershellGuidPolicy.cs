/*
 * Holds the settings that drive the GUID paginator: the per-query result cap, the number of parts
 * for the first split, the number of parts for each later re-split, and the starting range. All
 * values are fixed at construction and exposed read-only.
 */
using Ellavan.Common.Services;
using System;
using Ellavan.ADA.ExchangeServer.PowershellGuidPaginator.Interfaces;
using System.Diagnostics;

namespace Ellavan.ADA.ExchangeServer.PowershellGuidPaginator
{
    public class PowershellGuidPolicy : IPowershellGuidPolicy
    {
        private UInt32 m_InitialSplitCount;
        private UInt32 m_SubsequentSplitCount;
        private UInt32 m_MaxResultSize;
        private PowershellGuidBounds m_Bounds;

        /// <summary>
        /// Stores the counts as given without checking them.
        /// </summary>
        public PowershellGuidPolicy(UInt32 MaxResultSize, UInt32 initialSplitCount, UInt32 subsequentCount, PowershellGuidBounds initBounds = null)
        {
            m_MaxResultSize = MaxResultSize;
            m_InitialSplitCount = initialSplitCount;
            m_SubsequentSplitCount = subsequentCount;
            Trace.TraceInformation("Max result size: " + MaxResultSize.ToString() + ", initial split count: " + initialSplitCount + ", subsequent split count: " + subsequentCount);
            if (initBounds == null)
            {
                // With no initBounds, the range covers the whole unsigned 32-bit span, from 0 to
                // UInt32.MaxValue.
                m_Bounds = new PowershellGuidBounds(0, UInt32.MaxValue);
            }
            else
            {
                m_Bounds = initBounds;
            }
        }

        public PowershellGuidBounds Bounds
        {
            get { return m_Bounds; }
        }
        public UInt32 InitialSplitCount
        {
            get { return m_InitialSplitCount; }
        }
        public UInt32 MaxResultSize
        {
            get { return m_MaxResultSize; }
        }

        /// <summary>
        /// Exposes the subsequent split count, which is used only when a range's result reaches
        /// MaxResultSize.
        /// </summary>
        public UInt32 SplitCount
        {
            get { return m_SubsequentSplitCount; }
        }
    }
}
