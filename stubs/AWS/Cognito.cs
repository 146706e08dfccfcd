// Stand-in for the AWS Mobile SDK for Unity: Cognito identity credentials and the Cognito sync
// manager. The identity a player has is worked out here, not by a server: a new one in the pool
// when none is cached, the one a login belongs to once a login is added. The identity is cached in
// PlayerPrefs, as the SDK caches it on the device.
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.Runtime;
using UnityEngine;

namespace Amazon.CognitoIdentity
{
    public class IdentityChangedArgs : EventArgs
    {
        public string OldIdentityId { get; }
        public string NewIdentityId { get; }
        public IdentityChangedArgs(string oldIdentityId, string newIdentityId) { OldIdentityId = oldIdentityId; NewIdentityId = newIdentityId; }
    }

    public class CognitoAWSCredentials
    {
        readonly SortedDictionary<string, string> _logins = new SortedDictionary<string, string>();

        public string IdentityPoolId { get; }
        public RegionEndpoint Region { get; }
        public event EventHandler<IdentityChangedArgs> IdentityChangedEvent;

        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
            IdentityPoolId = identityPoolId;
            Region = region;
        }

        string CacheKey { get { return "CognitoIdentity." + IdentityPoolId; } }

        public string GetCachedIdentityId()
        {
            var id = PlayerPrefs.GetString(CacheKey, null);
            return string.IsNullOrEmpty(id) ? null : id;
        }

        /// <summary>Adds a login (provider, token); the credentials then stand for the identity of that login.</summary>
        public void AddLogin(string providerName, string token) { _logins[providerName] = token; }

        /// <summary>Resolves the identity and answers with its id.</summary>
        public void GetCredentialsAsync(Action<AmazonServiceResult<CognitoAWSCredentials, string>> callback, AsyncOptions options)
        {
            ServiceCall.Run(this, Resolve, callback, options == null || options.ExecuteCallbackOnMainThread);
        }

        /// <summary>The identity for the logins, else the cached one, else a new one in the pool; a change is cached and raised.</summary>
        internal string Resolve()
        {
            // Pool ids read "region:id"; the identities in a pool carry the same region prefix.
            var prefix = IdentityPoolId.Contains(":") ? IdentityPoolId.Split(':')[0] : Region.SystemName;
            var old = GetCachedIdentityId();
            var id = _logins.Count > 0
                ? prefix + ":" + ServiceCall.IdFrom(IdentityPoolId + "|" + string.Join("|", _logins.Select(l => l.Key + "=" + l.Value)))
                : old ?? prefix + ":" + Guid.NewGuid();
            if (id != old)
            {
                PlayerPrefs.SetString(CacheKey, id);
                IdentityChangedEvent?.Invoke(this, new IdentityChangedArgs(old, id));
            }
            return id;
        }

        internal void ClearIdentityCache() { PlayerPrefs.DeleteKey(CacheKey); }
    }
}

namespace Amazon.CognitoSync
{
    public class AmazonCognitoSyncConfig
    {
        public RegionEndpoint RegionEndpoint { get; set; }
    }
}

namespace Amazon.CognitoSync.SyncManager
{
    public class CognitoSyncManager
    {
        readonly Amazon.CognitoIdentity.CognitoAWSCredentials _credentials;

        public CognitoSyncManager(Amazon.CognitoIdentity.CognitoAWSCredentials credentials, AmazonCognitoSyncConfig config)
        {
            _credentials = credentials;
        }

        /// <summary>Wipes what is kept on the device: the cached identity, so the next call resolves anew.</summary>
        public void WipeData() { _credentials.ClearIdentityCache(); }
    }
}
