/*
 * Serves an Azure AD scope's snapshot. The constructor captures the settings, paths, logger,
 * client and user processor, and creates its own SKU processor. Collect records an error for the
 * scope through LogCollecionError and returns false. The static helpers assemble per-type map
 * creators, each of which pairs a key selector with a binary map storage named from the snapshot
 * path. SnapshotMapsExtensions returns the map extension and two base map names.
 */
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAdResources;
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.O365.AzureAd.Snapshot
{
    #region class AzureAdSnapshotCollector
    
    public class AzureAdSnapshotCollector
    {
        private readonly AzureAdSettings _azureAdSettings;
        private readonly ScopeCommonSettings _scopeSettings;
        private readonly DateTime _snapshotTime;
        private readonly string _snapshotDirectory;
        private readonly ILogger _logger;
        private readonly IAuthenticatedClient _authenticatedClient;
        private readonly IGraphApiConnectionSettings _azureAdGraphApiConnectionSettings;
        private readonly IProcessor<IGraphUser> _graphUserProcessor;
        private readonly IProcessor<ISubscribedSku> _subscribedSkuProcessor;

        private static readonly string BASE_MAP_NAME = MapNameEnum.IdNameMap.ToString();
        private static readonly string BASE_USER_UPN_MAP_NAME = MapNameEnum.UpnMap.ToString();
        private static readonly string BASE_GROUPS_MAIL_MAP_NAME = MapNameEnum.GroupMailMap.ToString();
        private static readonly string BASE_APPS_MAP_NAME = MapNameEnum.AppIdIdMap.ToString();
        /// <summary>
        /// Expression-bodied, so each read builds a new list of three entries: the map extension
        /// and the IdNameMap and UpnMap base names.
        /// </summary>
        public static IEnumerable<string> SnapshotMapsExtensions => new List<string>
        {
            SnapshotMapManger.MapExtension,
            BASE_MAP_NAME,
            BASE_USER_UPN_MAP_NAME,
        };

        #region ctor

        public AzureAdSnapshotCollector(AzureAdSettings azureAdsettings, string snapshotPath,
            ILogger logger, IAuthenticatedClient authenticatedClient, IGraphApiConnectionSettings settings
            , DateTime collectionTime, IProcessor<IGraphUser> userProcessor
            )
        {
            _azureAdSettings = azureAdsettings;
            // Reading ScopeSettings here makes a null azureAdsettings throw at construction rather
            // than later.
            _scopeSettings = azureAdsettings.ScopeSettings;
            _snapshotDirectory = snapshotPath;
            _logger = logger;
            _authenticatedClient = authenticatedClient;
            _azureAdGraphApiConnectionSettings = settings;
            _snapshotTime = collectionTime;
            _graphUserProcessor = userProcessor;
            // The SKU processor is created here, while the user processor is supplied by the
            // caller.
            _subscribedSkuProcessor = new SkuProcessor();
        }
        #endregion


        private SnapshotHeader GetSnapshotHeader()
        {
            // Stamps the header with the current snapshot version from
            // SnapshotInformationManagerFactoryNew.
            return new SnapshotHeader() { Version = SnapshotInformationManagerFactoryNew.CurrentSnapshotVersion };
        }


        #region ReadonlyList<MapCreated<TKey, TValue>>

        /// <summary>
        /// Returns two creators in order: one keyed by each user's Upn and written to the UPN map
        /// file, then the object-id creator from SnapshotObjectIdMapProvider.
        /// </summary>
        private static List<IMapCreator<IGraphUser>> GetUserMapCretaors(string snapshotPath)
        {
            // The UPN map file name is generated from the UPN base name, and the storage is
            // tagged with the UPN map name.
            string upnMapName = SnapshotMapManger.GenerateMapName(snapshotPath, BASE_USER_UPN_MAP_NAME);
            var creators = new List<IMapCreator<IGraphUser>>();

            creators.Add(new MapCreator<string, IGraphUser>(
                    keySelector: (user) => user.Upn,
                    mapWriter: new DefaultBinaryMapStorage<string>(upnMapName, BASE_USER_UPN_MAP_NAME)
                    ));

            creators.Add(SnapshotObjectIdMapProvider.GetCreator<IGraphUser>(snapshotPath));

            return creators;
        }


        /// <summary>
        /// Same pattern for groups keyed by Mail: the file name comes from the group-mail base
        /// name, but the storage is tagged with the IdNameMap base name. The object-id creator and
        /// then whatever TeamsMapHelper returns for the path are appended.
        /// </summary>
        private static List<IMapCreator<IGraphGroup>> GetGroupMapCretaors(string snapshotPath)
        {
            var nameMapName = SnapshotMapManger.GenerateMapName(snapshotPath, BASE_GROUPS_MAIL_MAP_NAME);
            var creators = new List<IMapCreator<IGraphGroup>>();

            creators.Add(new MapCreator<string, IGraphGroup>(
                keySelector: (group) => group.Mail,
                mapWriter: new DefaultBinaryMapStorage<string>(nameMapName, BASE_MAP_NAME)));

            creators.Add(SnapshotObjectIdMapProvider.GetCreator<IGraphGroup>(snapshotPath));

            var teamsMaps = TeamsMapHelper.CreateGroupMaps(snapshotPath);

            creators.AddRange(teamsMaps);

            return creators;
        }

        private static List<IMapCreator<ISubscribedSku>> GetSkuMapCreators(string snapshotPath)
        {
            var creator = new List<IMapCreator<ISubscribedSku>>();
            creator.Add(SnapshotObjectIdMapProvider.GetCreator<ISubscribedSku>(snapshotPath));
            return creator;
        }

        /// <summary>
        /// Generic form for any IGraphObject type that needs only the object-id map;
        /// GetSkuMapCreators builds the same single-creator list for SKUs.
        /// </summary>
        private static List<IMapCreator<T>> GetBasicIdNameMapCretaors<T>(string snapshotPath) where T : IGraphObject
        {
            var creators = new List<IMapCreator<T>>();
            creators.Add(SnapshotObjectIdMapProvider.GetCreator<T>(snapshotPath));
            return creators;
        }


        #endregion

        /// <summary>
        /// STAND-IN: the collecting body (reading users, groups and SKUs through the Graph
        /// connection into the snapshot files and their maps) is lost from the tree and is not
        /// rebuilt yet. The run is logged as a collection error for the scope and reported as
        /// failed, so the callers take their own failure path (Teams and membership collection
        /// are skipped).
        /// </summary>
        public bool Collect()
        {
            LogCollecionError("the snapshot collector is not available in this build");
            return false;
        }

        private static string ComplyPolicyStrings(IEnumerable<string> policyStrings)
        {
            // Duplicates are removed case-insensitively before trailing periods are trimmed, so
            // for "A.", "a." and "A" Distinct keeps "A." and "A", giving "A; A". An empty sequence
            // yields an empty string.
            var deviceCodes = policyStrings.Distinct(StringComparer.OrdinalIgnoreCase);
            return string.Join("; ", deviceCodes.Select(id => id.TrimEnd('.')));
        }

        private void LogCollecionError(string message)
        {
            // The message is formatted into the AzureSnapshotCollectingError resource and recorded
            // with the scope name, Error status and the collector event source.
            _logger.LogRecord(
                new ServiceRecord(string.Format(AzureAd.Resources.Resources.AzureSnapshotCollectingError, message), _scopeSettings.Name, Status.Error, CollectorResources.EventSource)
                );
        }
    }
    #endregion
}
