/*
 * Turns batches of identities into SignInEntity objects and writes attached ones as rows of a
 * DataTable. Create skips any identity lacking an issuer-assigned id, issuer or sign-in type. It
 * gets issuer and type entities from their own storages and stamps every entity from one call with
 * the same SignInId. AttachCore attaches those referenced entities through their storages before
 * adding the sign-in row, which stores only their ids. GetData returns just this storage's table.
 */
using Ellavan.O365.AzureAd.Snapshot;
using System;
using System.Collections.Generic;
using System.Data;
using Resources;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class SignInEntityStorage : EntityStorage<SignInEntity>
    {
        #region Fields

        private DataTable _passwordsDataTable;

        private readonly IssuerEntityStorage _issuerStorage;
        private readonly SignInTypeEntityStorage _signInTypeStorage;

        #endregion

        #region Private members

        /// <summary>
        /// _sessionSignInId groups the entities of one Create call, and _lastEntityId gives every
        /// entity a distinct Id across calls. For example, a first call with three identities, one
        /// lacking an issuer, yields Ids 0 and 1 with SignInId 0; the next call's first entity gets
        /// Id 2 and SignInId 1.
        /// </summary>
        private long _sessionSignInId;
        private long _lastEntityId;

        private readonly Dictionary<SignInEntity, long> _cache = new Dictionary<SignInEntity, long>();

        #endregion

        #region Constructors

        public SignInEntityStorage(StateInTimeDatabase database, IssuerEntityStorage issuersEntityStorage, SignInTypeEntityStorage signInTypeEntityStorage) : base(database)
        {
            _issuerStorage = issuersEntityStorage;
            _signInTypeStorage = signInTypeEntityStorage;

            _passwordsDataTable = new DataTable(string.Format(ServiceLogsTableName.AzureAdSignInEntity)) { CaseSensitive = false };

            // Id and SignInId are long columns to match the counters, while ItemId and SessionId
            // are int here.
            _passwordsDataTable.Columns.Add(AzureAdSnapshotColumns.Id, typeof(long));
            _passwordsDataTable.Columns.Add(AzureAdSnapshotColumns.SignInId, typeof(long));
            _passwordsDataTable.Columns.Add(AzureAdSnapshotColumns.Issuer, typeof(long));
            _passwordsDataTable.Columns.Add(AzureAdSnapshotColumns.SignInType, typeof(int));
            _passwordsDataTable.Columns.Add(AzureAdSnapshotColumns.IssuerAssignedId, typeof(string));
            _passwordsDataTable.Columns.Add(AzureAdSnapshotColumns.ItemId, typeof(int));
            _passwordsDataTable.Columns.Add(AzureAdSnapshotColumns.SessionId, typeof(int));
        }

        #endregion

        #region Public members

        public IEnumerable<SignInEntity> Create(IEnumerable<Identity> identities)
        {
            List<SignInEntity> signInList = new List<SignInEntity>();

            foreach (Identity identity in identities)
            {
                if (!Contains(identity))
                {
                    continue;
                }

                SignInEntity passwordSignInEntity = new SignInEntity
                {
                    Id = _lastEntityId++,
                    SignInId = _sessionSignInId,
                    IssuerAssignedId = identity.IssuerAssignedId,
                    SignInType = _signInTypeStorage.Create(identity.SignInType),
                    Issuer = _issuerStorage.Create(identity.Issuer),
                    Item = Database.GetItem()
                };

                signInList.Add(passwordSignInEntity);
            }

            // Incremented once per call, even when no identity qualified, so an empty batch still
            // uses up a SignInId.
            ++_sessionSignInId;

            return signInList;
        }

        /// <summary>
        /// Returns true only when IssuerAssignedId, Issuer and SignInType are all non-null and
        /// non-empty.
        /// </summary>
        private static bool Contains(Identity identity)
        {
            if (string.IsNullOrEmpty(identity.IssuerAssignedId))
            {
                return false;
            }

            if (string.IsNullOrEmpty(identity.Issuer))
            {
                return false;
            }

            if (string.IsNullOrEmpty(identity.SignInType))
            {
                return false;
            }

            return true;
        }

        protected override void AttachCore(SignInEntity signIn)
        {
            _issuerStorage.Attach(signIn.Issuer);
            _signInTypeStorage.Attach(signIn.SignInType);
            _passwordsDataTable.Rows.Add(Convert(signIn));
        }

        /// <summary>
        /// Writes Issuer.IssuerId and SignInType.SignInTypeId, so both references and an Item with
        /// its Session must be set.
        /// </summary>
        private DataRow Convert(SignInEntity passwordSignIn)
        {
            DataRow row = _passwordsDataTable.NewRow();

            row[AzureAdSnapshotColumns.Id] = passwordSignIn.Id;
            row[AzureAdSnapshotColumns.SignInId] = passwordSignIn.SignInId;
            row[AzureAdSnapshotColumns.Issuer] = passwordSignIn.Issuer.IssuerId;
            row[AzureAdSnapshotColumns.SignInType] = passwordSignIn.SignInType.SignInTypeId;
            row[AzureAdSnapshotColumns.IssuerAssignedId] = passwordSignIn.IssuerAssignedId;
            row[AzureAdSnapshotColumns.ItemId] = passwordSignIn.Item.ItemId;
            row[AzureAdSnapshotColumns.SessionId] = passwordSignIn.Item.Session.SessionId;

            return row;
        }

        public override ICollection<DataTable> GetData()
        {
            List<DataTable> list = new List<DataTable>();

            list.Add(_passwordsDataTable);

            return list;
        }

        #endregion
    }
}
