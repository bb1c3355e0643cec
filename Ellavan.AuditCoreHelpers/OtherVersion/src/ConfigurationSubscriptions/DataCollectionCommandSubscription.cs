/*
 * Delivers data-collection commands addressed to one container of one audited system. The policy
 * watches the command node on the configuration server and skips the initial snapshot. Of later
 * attribute changes and created subnodes of the command node type, it turns only those whose
 * parsed command matches both the audited system and the container into events carrying the
 * command. The helper builds such a subscription, starts it and attaches a handler that cancels a
 * token when the cancel command arrives.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    /// <summary>
    /// Класс для распознавания зарегистрированного объекта DataCollectionCommandEventArgs.
    /// </summary>
    public class DataCollectionCommandEventArgs : EventArgs
    {
        #region fields
        /// <summary>
        /// Set once from the constructor and exposed read-only through Command.
        /// </summary>
        private DataCollectionCommand _command;
        #endregion

        #region ctor
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="command">Команда сбора данных</param>
        public DataCollectionCommandEventArgs(DataCollectionCommand command)
        {
            SetCommand(command);
        }
        #endregion

        #region properties
        public DataCollectionCommand Command
        {
            get { return this._command; }
        }
        #endregion

        #region methods
        private void SetCommand(DataCollectionCommand command)
        {
            this._command = command;
        }
        #endregion
    }

    /// <summary>
    /// <para>Subscription in to objects file system for receiving data collection command
    /// Подписка в ЗО на прием команд управления сбором данных</para>
    /// </summary>
    public partial class DataCollectionCommandSubscription : ConfigurationSubscription<DataCollectionCommandEventArgs>
    {
        /// <summary>
        /// Builds the single policy that a constructor in another part of this partial class can
        /// pass to the base class. The container id is kept as text because the policy compares it
        /// with the command's container.
        /// </summary>
        private static List<ISubscriptionPolicy<DataCollectionCommandEventArgs>> CreateBasePolicies(string containerId, Guid auditedSystemId)
        {
            var policies = new List<ISubscriptionPolicy<DataCollectionCommandEventArgs>>();

            policies.Add(new DataCollectionCommandSubcriptionPolicy(containerId, auditedSystemId));

            return policies;
        }
    }

    public class DataCollectionCommandSubcriptionPolicy : ISubscriptionPolicy<DataCollectionCommandEventArgs>
    {
        /// <summary>
        /// Subscribes to the command node itself with initial data. The initial data is still
        /// rejected in TryCreateEvent, so only changes after startup produce commands.
        /// </summary>
        private const EnumSubscribeOptions Options = EnumSubscribeOptions.Node | EnumSubscribeOptions.InitData;

        public DataCollectionCommandSubcriptionPolicy(string containerId, Guid auditedSystemId)
        {
            this._containerId = containerId;
            this._auditedSystemId = auditedSystemId;
        }

        #region ISubscriptionPolicy<DataCollectionCommandEventArgs> Members

        /// <summary>
        /// Makes a new subscription on each call, so every Subscribe of the owning class works with
        /// fresh objects instead of restarting old ones.
        /// </summary>
        public IEnumerable<IConfigServerSubscription> CreateSubscriptions()
        {
            var subscriptions = new List<IConfigServerSubscription>();
            var csm = ConfigSubscriptionsMgrFactory.GetInstance();

            IConfigServerSubscription s2 = csm.CreateSubscription(Options, EnumNodeModifyContent.AllContent, ConfigServerNames.ManagedObjectsDataCollectionCommandNodePath, null);

            subscriptions.AddRange(new IConfigServerSubscription[] { s2 });

            return subscriptions;
        }

        public bool TryCreateEvent(IConfigServerSubscription subscription, bool bInitialData, ISubscribeModification subscriptionModification, out DataCollectionCommandEventArgs eventArgs)
        {
            // eventArgs stays null on every path that returns false.
            eventArgs = null;

            //Срабатывание событие начальных циклов создания, если их конфигурация сохраняется в ZO
            if (bInitialData)
                return false;


            // The mask is tested for equality, not as a bit test. Only a modification that is
            // exactly AttributesModified or exactly SubnodeCreated is considered.
            if (subscriptionModification.ModifyMask == EnumNodeModifyContent.AttributesModified || subscriptionModification.ModifyMask == EnumNodeModifyContent.SubnodeCreated)
            {
                // The node type is checked before parsing, so CreateFromNode only ever sees nodes
                // of the command type.
                if (subscriptionModification.ModifiedData.NodeType.Equals(ConfigServerHelpers.ConfigServerNames.ManagedObjectsDataCollectionCommandNodeType))
                {
                    var command = DataCollectionCommand.CreateFromNode(subscriptionModification.ModifiedData, subscriptionModification.Path);

                    // Both the audited system and the container must match. Commands meant for
                    // other receivers on the same node are dropped without an event.
                    if(command.AuditedSystem == _auditedSystemId)
                    {
                        if(command.Container == _containerId)
                        {
                            eventArgs = new DataCollectionCommandEventArgs(command);
                            return true; 
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region fields
        private string _containerId;
        private Guid _auditedSystemId;
        #endregion
    }

    public class DataCollectionCommandSubscriptionHelper
    {
        public static DataCollectionCommandSubscription CreateStopButtonSubscription(Guid containerId, Guid auditedSystemId, Ellavan.Common.Services.Threading.ICancellationTokenSource cancellationToken)
        {
            // The container Guid goes in as Guid.ToString(), so a command is only accepted when
            // its container compares equal to that textual form.
            DataCollectionCommandSubscription dataCollectionCommandSubscription = new DataCollectionCommandSubscription(containerId.ToString(), auditedSystemId);
            dataCollectionCommandSubscription.Subscribe();
            // The handler is attached after Subscribe. The initial snapshot is ignored by the
            // policy anyway, so only later commands reach it. The caller owns the returned object
            // and must Dispose or Unsubscribe it to release the subscription.
            dataCollectionCommandSubscription.ConfigurationChanged += delegate (object sender, DataCollectionCommandEventArgs e)
            {
                // Commands with any other name reach this handler but are ignored.
                if (e.Command.Name == ConfigServerHelpers.ConfigServerNames.CancelCollectionCommand)
                {
                    Trace.TraceInformation("Получена команда остановки сбора данных");
                    cancellationToken.Cancel();
                }
            };
            return dataCollectionCommandSubscription;
        }
    }
}
