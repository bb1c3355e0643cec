/*
 * Strips from each group policy change every detail the predicate matches. It then drops the
 * containers this leaves empty and returns only the changes that still hold a container.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
	internal static class ExceptPolicyChanges
	{
		public static IEnumerable<GPChangeElem> Except(GPChanges gpChanges, Func<GPChangeContainer, GPChangeDetails, bool> predicate)
		{
			// Cast throws if any item is not a GPChangeElem. The elements are edited in place, so
			// the input's own elements are changed as well.
			var convertedGpChanges = gpChanges.Cast<GPChangeElem>().ToList();
			foreach (var change in convertedGpChanges)
			{
				foreach (var container in change.arrGPChangeContainer)
				{
					container.arrGPChangeDetails.RemoveAll(propertyChange => predicate(container, propertyChange));
				}
				change.arrGPChangeContainer = change.arrGPChangeContainer.Where(container => container.arrGPChangeDetails.Any()).ToList();
			}
			// Filtering is deferred, but the removals above have already happened.
			return convertedGpChanges.Where(change => change.arrGPChangeContainer.Any());
		}
	}
}
