/*
 * Turns a loader of string sets into a loader of int sets by passing the context unchanged to the
 * wrapped loader and converting its result with ConvertToIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Loader;

namespace Ellavan.Spa.Common.Core.Loader
{
    public class ConvertingStringToIntLoaderWrapper<C> : IContextLoader<C, HashSet<int>>
    {
        private readonly IContextLoader<C, HashSet<string>> target;

        public ConvertingStringToIntLoaderWrapper(IContextLoader<C, HashSet<string>> target)
        {
            if(target==null)
                throw new ArgumentNullException(nameof(target));
            this.target = target;
        }

        public HashSet<int> Load(C context)
        {
            // Values that convert to the same int appear once in the returned set.
            var result = this.target.Load(context).ConvertToIds().ToHashSet();
            return result;
        }
    }
}
