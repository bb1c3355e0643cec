/*
 * Answers named data commands by reading from a data reader, building a node tree and wrapping it
 * in a data response. DataCommandHandler looks the command name up in a static table; each entry
 * turns the raw command into typed request data, most through CommandMapper, and passes it to an
 * overload that queries the reader and builds a tree with AuditTreeBuilder. MakeDataNode wraps
 * every tree under a data node carrying the reader's version string. The two paged reads,
 * sensitive documents and source children, also attach a serialized, hex-encoded continuation
 * token built from the reader's paging reference. DataCommandHandlerCreator holds the shared
 * dependencies and passes them to a new handler on each call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Services;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.Common.Messaging;
using Ellavan.DDC.API;
using Ellavan.DDC.TransportApi;

namespace Ellavan.DDC.TransportApi
{
    /// <summary>
    /// Holds the dependencies that the static handlers need and passes them to whichever handler
    /// the command name selects.
    /// </summary>
    internal sealed class DataCommandHandler : CommandHandler
    {
        /// <summary>
        /// The reader is supplied as a factory rather than an instance, and CreateResponseCore
        /// calls it once per command.
        /// </summary>
        public DataCommandHandler(Func<IIxdevoApiDataReader> drFrom, IIxdevoTaxonomyStore taxonomyStore, IRefreshable refreshable, ILogWriter log, IIdLookup idLookup)
        {
            _drFrom = drFrom;
            _taxonomyStore = taxonomyStore;
            _refreshable = refreshable;
            _log = log;
            _idLookup = idLookup;
        }

        /// <summary>
        /// Invoked once per command in CreateResponseCore, so each command works against whatever
        /// reader the factory returns at that moment.
        /// </summary>
        private Func<IIxdevoApiDataReader> _drFrom;
        private IIxdevoTaxonomyStore _taxonomyStore;
        private IRefreshable _refreshable;
        private ILogWriter _log;
        private IIdLookup _idLookup;
        
        /// <summary>
        /// Static table shared by all instances, mapping a command name to its handler. Every
        /// handler has the same six-parameter shape so any of them can be called the same way, and
        /// each ignores the arguments it does not need. Keys use the default string comparer, so
        /// names must match exactly, including case. The ReadSources name maps to the method called
        /// ReadDocuments.
        /// </summary>
        private static readonly Dictionary<string, Func<IIxdevoApiDataReader, IIxdevoTaxonomyStore,
                                                        IRefreshable, IIdLookup,
                                                        Command, CancellationToken, DataResponse>>
            _dataRequestHandlerFactory = new Dictionary<string, Func<IIxdevoApiDataReader, 
                                                                    IIxdevoTaxonomyStore,
                                                                    IRefreshable,
                                                                    IIdLookup,
                                                                    Command, CancellationToken, DataResponse>>
            {
                        {CommandNames.ReadSources, ReadDocuments},
                        {CommandNames.ReadSourcesChildren, ReadSourcesChildren},
                        {CommandNames.ReadTaxonomies, ReadOtherTaxonomies},
                        {CommandNames.ReadContainerStats, ReadContainerStats},
                        {CommandNames.ReadSourcesStat, ReadSourcesStat},
                        {CommandNames.ReadSensitiveDocuments, ReadSensitiveDocuments}
            };

        /// <summary>
        /// Any exception from the lookup, the reader factory or the handler is logged as an error
        /// and rethrown with its original stack trace. An unknown name is therefore logged twice,
        /// once as information and once as an error.
        /// </summary>
        protected override DataResponse CreateResponseCore(Command command, CancellationToken cancellationToken)
        {
            try
            {
                var commandName = command.Name;
                string strCommand;
                strCommand = commandName;
                // A null command name makes the dictionary lookup throw ArgumentNullException,
                // which the catch logs and rethrows like any other failure.
                if (!_dataRequestHandlerFactory.ContainsKey(strCommand))
                {
                    _log.TraceInformation("EllavanCommandHandler: Unknown command: " + strCommand);
                    throw new Exception("Unknown command: " + strCommand + System.Environment.NewLine);
                }

                // The reader factory is called here, before the handler runs. If it throws, the
                // handler is never invoked.
                var response = _dataRequestHandlerFactory[strCommand]
                    (_drFrom(), _taxonomyStore, _refreshable, _idLookup, command, cancellationToken);
                return response;
            }
            catch (Exception ex)
            {
                _log.TraceError(string.Format("CommandHandler event Message: {0}", ex));
                throw;
            }
        }

        #region Data Requests

        /// <summary>
        /// Maps the command as an ID-only request and lets the overload resolve the tracking GUID
        /// to a source ID.
        /// </summary>
        private static DataResponse ReadDocuments(IIxdevoApiDataReader dr,
                                                           IIxdevoTaxonomyStore taxonomyStore,
                                                           IRefreshable refreshable,
                                                           IIdLookup idLookup,
                                                           Command command,
                                                           CancellationToken cancellationToken)
        {
            var commandData = new CommandMapper().MapIdOnlyRequest(command);

            return ReadDocuments(dr, idLookup, commandData, cancellationToken);
        }

        /// <summary>
        /// Maps the command as a paged query so that the start index, page limit, cursor and
        /// continuation token can be read from it.
        /// </summary>
        private static DataResponse ReadSensitiveDocuments(IIxdevoApiDataReader dr,
                                                           IIxdevoTaxonomyStore taxonomyStore,
                                                           IRefreshable refreshable,
                                                           IIdLookup idLookup,
                                                           Command command,
                                                           CancellationToken cancellationToken)
        {
            var commandData = new CommandMapper().MapPagedQuery(command);

            return ReadSensitiveDocuments(dr, taxonomyStore, refreshable, commandData, cancellationToken);
        }

        /// <summary>
        /// Returns one page of sensitive documents together with a fresh continuation token. The
        /// client sends that token back to fetch the next page, and it arrives here as the incoming
        /// token data.
        /// </summary>
        private static DataResponse ReadSensitiveDocuments(IIxdevoApiDataReader dr,
                                                           IIxdevoTaxonomyStore taxonomyStore,
                                                           IRefreshable refreshable,
                                                           ContinuationState commandData,
                                                           CancellationToken cancellationToken)
        {
            // Without an explicit page limit a page holds 5000 documents. A limit of 200 gives
            // pages of 200.
            int pageSize = commandData.GetPageLimit() ?? 5000;
            // The paging reference and rebuild marker come from the token the client sent back, so
            // the reader can continue from where the previous page ended.
            long pagingReference = commandData.GetTokenData().PagingReference;
            string lastDatabaseIndexRebuild = commandData.GetTokenData().LastDatabaseIndexRebuild;
            string cursor = commandData.GetCursor();

            IxdevoApiDocumentsResponse sensitiveDocuments = dr.ReadSensitiveDocuments(
                commandData.GetStartIndex(),
                pageSize,
                pagingReference,
                lastDatabaseIndexRebuild,
                cursor
                );
            // The outgoing token takes both values from this response, not from the request, so
            // each page hands the client the reference for the following page.
            var token = new ContinuationTokenData()
            {
                PagingReference = sensitiveDocuments.Documents.PagingReference,
                LastDatabaseIndexRebuild = sensitiveDocuments.Documents.LastDatabaseIndexRebuild
            };
            var docs = AuditTreeBuilder.BuildDocumentsTree(sensitiveDocuments.Documents, taxonomyStore, refreshable);
            var dataNode = MakeDataNode(sensitiveDocuments.QsVersion, docs);
            // The token is serialized and hex-encoded so it fits in a string attribute and can be
            // passed back unchanged.
            dataNode.SetAttribute(CommandDataPaths.ContinuationToken, SerializeHelper.Serialize(token).ToHexString());
            // Tells the client whether the database index was rebuilt since its previous request,
            // as the reader reports it.
            dataNode.SetAttribute(CommandDataPaths.DatabaseRebuiltSinceLastRequest, sensitiveDocuments.Documents.DatabaseRebuiltSinceLastRequest);
            var response = new DataResponse(dataNode, false);
            return response;
        }

        /// <summary>
        /// The tracking ID arrives as a GUID, while the reader expects an integer source ID, so the
        /// lookup converts it first.
        /// </summary>
        private static DataResponse ReadDocuments(IIxdevoApiDataReader dr,
                                                           IIdLookup idLookup,
                                                           TrackingHolder commandData,
                                                           CancellationToken cancellationToken)
        {
            int sourceId = idLookup.GetIdForGuid(commandData.GetTrackingId());
            IxdevoApiSourcesResponse sources = dr.ReadSources(sourceId);
            IACNode tree = AuditTreeBuilder.BuildSourcesTree(sources.Sources);
            return MakeDataResponse(sources.QsVersion, tree);
        }

        private static DataResponse ReadOtherTaxonomies(IIxdevoApiDataReader dr,
                                                           IIxdevoTaxonomyStore taxonomyStore,
                                                           IRefreshable refreshable,
                                                           IIdLookup idLookup,
                                                           Command command,
                                                           CancellationToken cancellationToken)
        {
            var commandData = new CommandMapper().MapIdOnlyQuery(command);

            return ReadOtherTaxonomies(dr, taxonomyStore, refreshable, commandData, cancellationToken);
        }

        /// <summary>
        /// Fetches all taxonomies, stores them and calls Refresh, in that order, before building
        /// the tree, so the builder receives the refreshable after the refresh. The mapped request
        /// data is not read.
        /// </summary>
        private static DataResponse ReadOtherTaxonomies(IIxdevoApiDataReader dr,
                                                           IIxdevoTaxonomyStore taxonomyStore,
                                                           IRefreshable refreshable,
                                                           IdOnlyQueryData commandData,
                                                           CancellationToken cancellationToken)
        {
            var taxonomiesResponse = dr.ReadTaxonomies();
            taxonomyStore.SetTaxonomies(taxonomiesResponse.Taxonomies);
            refreshable.Refresh();
            
            // Built with the same source-stats tree builder that ReadSourcesStat uses, fed here
            // with the taxonomy list.
            var tree = AuditTreeBuilder.BuildSourceStatsTree(taxonomiesResponse.Taxonomies, refreshable);

            return MakeDataResponse(taxonomiesResponse.QsVersion, tree);
        }

        private static DataResponse ReadSourcesChildren(IIxdevoApiDataReader dr,
                                                           IIxdevoTaxonomyStore taxonomyStore,
                                                           IRefreshable refreshable,
                                                           IIdLookup idLookup,
                                                           Command command,
                                                           CancellationToken cancellationToken)
        {
            var commandData = new CommandMapper().MapSourcesChildrenQuery(command);

            return ReadSourcesChildren(dr, refreshable, commandData, cancellationToken);
        }


        /// <summary>
        /// This read needs no request data, so the command is not mapped.
        /// </summary>
        private static DataResponse ReadSourcesStat(IIxdevoApiDataReader dr,
                                                           IIxdevoTaxonomyStore taxonomyStore,
                                                           IRefreshable refreshable,
                                                           IIdLookup idLookup,
                                                           Command command,
                                                           CancellationToken cancellationToken)
        {
            return ReadSourcesStat(dr, refreshable, cancellationToken);
        }

        private static DataResponse ReadContainerStats(IIxdevoApiDataReader dr,
                                                           IIxdevoTaxonomyStore taxonomyStore,
                                                           IRefreshable refreshable,
                                                           IIdLookup idLookup,
                                                           Command command,
                                                           CancellationToken cancellationToken)
        {
            var commandData = new CommandMapper().MapContainerStatsQuery(command);

            return ReadContainerStats(dr, refreshable, commandData, cancellationToken);
        }

        #endregion
        
        #region Support for Data Requests
        
        /// <summary>
        /// Returns one page of a container's children plus a continuation token for the next page,
        /// like the sensitive-document read but without a cursor or rebuild tracking.
        /// </summary>
        private static DataResponse ReadSourcesChildren(IIxdevoApiDataReader dr,
                                                        IRefreshable refreshable,
                                                        ReadSourcesChildrenCommandData commandData,
                                                        CancellationToken cancellationToken)
        {
            // Without an explicit page count a page holds 5000 children.
            int pageSize = commandData.PageCount ?? 5000;
            var containerChildren =
                dr.ReadSourcesChildren(
                    commandData.PageId, pageSize, commandData.ContinuationToken.PagingReference);
            var tree = AuditTreeBuilder.BuildSourcesChildrenTree(containerChildren.SourcesChildrenList);
            // This read has no rebuild marker, so the token stores an empty string for it and only
            // the paging reference advances between pages.
            var token = new ContinuationTokenData()
            {
                PagingReference = containerChildren.SourcesChildrenList.PagingReference,
                LastDatabaseIndexRebuild = string.Empty
            };
            var dataNode = MakeDataNode(containerChildren.QsVersion, tree);
            dataNode.SetAttribute(CommandDataPaths.ContinuationToken, SerializeHelper.Serialize(token).ToHexString());
            var response = new DataResponse(dataNode, false);
            return response;
        }

        /// <summary>
        /// Unpaged: it reads every source statistic in one call and returns no continuation token.
        /// </summary>
        private static DataResponse ReadSourcesStat(IIxdevoApiDataReader dr,
                                                    IRefreshable refreshable,
                                                    CancellationToken cancellationToken)
        {
            IxdevoApiSourceStatResponse sourcesStat = dr.ReadSourcesStat();
            IACNode tree = AuditTreeBuilder.BuildSourceStatsTree(sourcesStat.IxdevoSourceStats.SourceStats, refreshable);
            return MakeDataResponse(sourcesStat.QsVersion, tree);
        }

        /// <summary>
        /// Reads statistics for the single page ID given in the request. The result is unpaged and
        /// carries no continuation token.
        /// </summary>
        private static DataResponse ReadContainerStats(IIxdevoApiDataReader dr,
                                                       IRefreshable refreshable,
                                                       ReadContainerStatsCommandData commandData,
                                                       CancellationToken cancellationToken)
        {
            IxdevoContainerStatsResponse sourcesStat = dr.ReadContainerStats(commandData.PageId);
            IACNode tree = AuditTreeBuilder.BuildContainerStatsTree(sourcesStat.ContainerStats, refreshable);
            return MakeDataResponse(sourcesStat.QsVersion, tree);
        }

        /// <summary>
        /// Used by the unpaged reads. The paged reads call MakeDataNode directly so they can add
        /// token attributes before wrapping the node in a response.
        /// </summary>
        private static DataResponse MakeDataResponse(string qsVersion, IACNode tree)
        {
            IACNode dataNode = MakeDataNode(qsVersion, tree);
            return new DataResponse(dataNode, false);
        }

        /// <summary>
        /// Creates the data node with its version attribute, records the reader's version string
        /// and hangs the result tree beneath it as its child.
        /// </summary>
        private static IACNode MakeDataNode(string qsVersion, IACNode tree)
        {
            var dataNode = ACNodeFactory.CreateNode(CommandDataPaths.DataNode, CommandDataPaths.DataVersionAttr);
            dataNode.SetAttribute(CommandDataPaths.QsVersionAttr, qsVersion);
            dataNode.AddChild(tree);
            return dataNode;
        }
        #endregion
    }
    #region Factory
    /// <summary>
    /// Holds the dependencies and builds command handlers from them.
    /// </summary>
    internal sealed class DataCommandHandlerCreator: CommandHandlerCreator
    {
        public DataCommandHandlerCreator(Func<IIxdevoApiDataReader> drFrom, 
                                     IIxdevoTaxonomyStore taxonomyStore,
                                     IRefreshable refreshable,
                                     ILogWriter log,
                                     IIdLookup idLookup)
        {
            _drFrom = drFrom;
            _taxonomyStore = taxonomyStore;
            _refreshable = refreshable;
            _log = log;
            _idLookup = idLookup;
        }

        private readonly Func<IIxdevoApiDataReader> _drFrom;
        private ILogWriter _log;
        private IIxdevoTaxonomyStore _taxonomyStore;
        private IRefreshable _refreshable;
        private IIdLookup _idLookup;
        
        /// <summary>
        /// Returns a new handler on every call, built the same way whatever the command is. Every
        /// handler gets the same taxonomy store, refreshable, log and lookup, so taxonomies stored
        /// while handling one command are in the store that later handlers use.
        /// </summary>
        public override CommandHandler CreateCommandHandler(Command command)
        {
            return new DataCommandHandler(_drFrom, _taxonomyStore, _refreshable, _log, _idLookup);
        }
    }
    #endregion
}
