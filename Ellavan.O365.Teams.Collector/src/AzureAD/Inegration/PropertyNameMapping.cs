/*
 * Provides a case-insensitive, read-only lookup from internal team setting names to readable
 * labels. TeamPropertyCollector uses it to relabel the _Text of "Update team" property nodes, so
 * only names listed here get relabeled.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Collector.AzureAD.Inegration
{
    public class PropertyNameMapping
    {
        /// <summary>
        /// Keys use OrdinalIgnoreCase, so "allowgiphy" and "AllowGiphy" find the same label.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> _teamPropertyNameMappings =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"AllowGiphy", "Allow Giphy"},
                {"GiphyContentRating", "Giphy content rating"},
                {"AllowStickersAndMemes", "Allow Stickers and memes"},
                {"AllowCreateUpdateChannels", "Allow create/update channels"},
                {"AllowDeleteChannels", "Allow delete channels"},
                {"AllowAddRemoveApps", "Allow add/remove apps"},
                {"AllowCreateUpdateRemoveTabs", "Allow add/remove/update tabs"},
                {"AllowCreateUpdateRemoveConnectors", "Allow create/update/remove connectors"},
                {"AllowUserEditMessages", "Allow user edit messages"},
                {"AllowUserDeleteMessages", "Allow User Delete Messages"},
                {"AllowOwnerDeleteMessages", "Allow owner delete messages"}
            };

        /// <summary>
        /// Exposes the same dictionary instance on every call; its declared type offers no
        /// mutators.
        /// </summary>
        public static IReadOnlyDictionary<string, string> Team => _teamPropertyNameMappings;
    }
}
