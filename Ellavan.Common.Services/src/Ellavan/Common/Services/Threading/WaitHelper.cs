/*
 * Waits until every element of a list is signaled by splitting it into groups of at most 60 and
 * calling WaitHandle.WaitAll on each group in turn, staying under that call's 64-handle limit. An
 * empty list returns at once; an element that is not a WaitHandle throws before any waiting
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.Common.Services.Threading
{
    public static class WaitHelper
    {
        public static void WaitAll<T>(List<T> waitHandles)
        {
            T firstHandle = default(T);
            if (waitHandles.Count == 0)
            {
                return;
            }

            var partHandles = new List<List<WaitHandle>>();
            foreach (var handle in waitHandles)
            {
                firstHandle = handle;
                // A new group opens at the start and whenever the last one holds 60, so 130
                // handles give groups of 60, 60 and 10.
                if (partHandles.Count == 0 || partHandles.Last().Count >= 60)
                {
                    partHandles.Add(new List<WaitHandle>());
                }

                if (handle is WaitHandle)
                {
                    partHandles.Last().Add(handle as WaitHandle);
                }
                else
                {
                    throw new Exception();
                }
            }

            foreach (var waitHandle in partHandles)
            {
                WaitHandle.WaitAll(waitHandle.ToArray());
            }
        }
    }
}
