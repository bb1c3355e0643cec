using Ellavan.O365.AzureAd.ManagementApi;

namespace Ellavan.O365.AzureAd.EventChangeMatching.DiffQueryMatchingRules
{
    /// <summary>
    /// Changes got from the AzureAD undergo the DiffQuery matching rule interference,
    /// { see <see cref="DiffQueryResultProcessor{TData}"/>}. 
    /// The rule is applied to a attribute. <see cref="DiffQueryResultProcessor{TData}.GetRule"/>. The below enumeration defines 
    /// the rule. They are used by the implementations of <see cref="ICommonEventConditionsProvider"/>
    /// </summary>
    internal enum DiffQueryMatchingRule
    {
        /// <summary>
        /// MatchByObject, MatchByProperty and MatchByPropertyGuid set how an event is paired with a
        /// change. Unknown marks the case where no rule applies.
        /// </summary>
        MatchByObject,
        MatchByProperty,
        MatchByPropertyGuid,
        Unknown,
        // Lost from the tree: AdEventMatcher takes every event for a change of this rule.
        Unmatchable
    }
}
