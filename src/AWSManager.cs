using UnityEngine;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.CognitoSync;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using Amazon.Runtime;
using Amazon.CognitoSync.SyncManager;
using System.Collections.Generic;
using System;
using PhotoFinish.Storage;

/// <summary>
/// Singleton in charge of Amazon Web Services functionality
/// </summary>
public class AWSManager : TTMonoBehaviour
{
    public delegate void IdentityChangedHandler();
    public delegate void DeviceRegisteredHandler();

    /// <summary>
    /// Fires when identity changed
    /// </summary>
    public static event IdentityChangedHandler OnIdentityChange;

    /// <summary>
    /// Fires when device was registered with AWS
    /// </summary>
    public static event DeviceRegisteredHandler OnDeviceRegistered;

    public static AWSManager Instance;

    /// <summary>
    /// Currently configured for US East (N. Virginia) Region.
    /// </summary>
	private string IdentityPoolId = "YOUR_COGNITO_IDENTITY_POOL_ID";
    
    /// <summary>
    /// Set this by calling RegisterDevice
    /// </summary>
    private string _snsPlatformEndpointArn;

    private Dictionary<iLoc.Language, string> _localizedTopics;

	private string PlatformApplicationArn = "YOUR_SNS_PLATFORM_APPLICATION_ARN";   // the SNS platform application ARN for FCM
	private string GoogleConsoleProjectNumber = "YOUR_GOOGLE_PROJECT_NUMBER";   // the google-services.json "project number" from Google Firebase

    /// <summary>
    /// Currently configured for US East (N. Virginia) Region.
    /// </summary>
    public string CognitoIdentityRegion = RegionEndpoint.USEast1.SystemName;

    /// <summary>
    /// Currently configured for US West (Oregon) Region.
    /// </summary>
    public string APIGatewayRegion = RegionEndpoint.USWest2.SystemName;

    /// <summary>
    /// Currently configured for US East (N. Virginia) Region.
    /// </summary>
    private string SNSRegion = RegionEndpoint.USEast1.SystemName;

    private string _cognitoId;
    private string _androidGcmToken;

    public CognitoSyncManager syncManager;

    private CognitoAWSCredentials _credentials;
    private IAmazonSimpleNotificationService _snsClient;

    /// <summary>
    /// Returns cognito id
    /// </summary>
    public string GetCognitoId()
    {
        return _cognitoId;
    }

    /// <summary>
    /// Returns the GCM token for android
    /// </summary>
    public string GetGcmToken()
    {
        return _androidGcmToken;
    }

    /// <summary>
    /// Raises identity changed
    /// </summary>
    public static void RaiseIdentityChanged()
    {
        // Trigger event
        if (OnIdentityChange != null)
            OnIdentityChange();
    }

    /// <summary>
    /// Raises device registered
    /// </summary>
    public static void RaiseDeviceRegistered()
    {
        // Trigger event
        if (OnDeviceRegistered != null)
            OnDeviceRegistered();
    }
 
    // Unity Awake is called when the script instance is being loaded.
    protected override void TTAwake()
    {
        // Last instance to run Awake wins; other classes reach this component only through this
        // static field.
        Instance = this;

        // Only languages added here can be subscribed to; SubscribeToTopics falls back to English
        // for any other language.
        _localizedTopics = new Dictionary<iLoc.Language, string>();
        _localizedTopics[iLoc.Language.English] = "YOUR_SNS_TOPIC_ARN_ENGLISH";
        _localizedTopics[iLoc.Language.French] = "YOUR_SNS_TOPIC_ARN_FRENCH";
        _localizedTopics[iLoc.Language.Italian] = "YOUR_SNS_TOPIC_ARN_ITALIAN";
        _localizedTopics[iLoc.Language.German] = "YOUR_SNS_TOPIC_ARN_GERMAN";
        _localizedTopics[iLoc.Language.Spanish] = "YOUR_SNS_TOPIC_ARN_SPANISH";
        _localizedTopics[iLoc.Language.Chinese] = "YOUR_SNS_TOPIC_ARN_CHINESE";
        _localizedTopics[iLoc.Language.Japanese] = "YOUR_SNS_TOPIC_ARN_JAPANESE";
        _localizedTopics[iLoc.Language.Arabic] = "YOUR_SNS_TOPIC_ARN_ARABIC";
    }

    /// <summary>
    /// Request new AWSCredentials from cognito.
    /// </summary>
    /// <param name="cb">Cb.</param>
    public void RefreshCredentials(Action cb=null, Action errorCb=null)
    {
        // The callback is marshalled to the main thread, so cb and errorCb may touch Unity
        // objects. On failure only errorCb runs, never cb.
        Credentials.GetCredentialsAsync(result =>
        {
            if(result.Exception != null)
            {
                Logger.Exception(result.Exception);
                if(errorCb != null)
                {
                    errorCb();
                }
                return;
            }

            if(cb != null)
            {
                cb();
            }

        }, new AsyncOptions { ExecuteCallbackOnMainThread = true });
    }

	public void Initialize(string facebookAccessToken = null)
    {
        // The AWS SDK needs its Unity initializer on a live GameObject before any async call is
        // made, so this has to come first.
        UnityInitializer.AttachToGameObject(this.gameObject);

        // A null token leaves the credentials unauthenticated; AddLogin and the refresh only
        // happen when a token is given.
        SetFacebookCredentials(facebookAccessToken);

        // Device registration runs before the sync manager exists and does not wait for it; its
        // result arrives later through OnDeviceRegistered.
        RegisterDevice();

        // Sync uses the same region as the identity pool, because the sync manager is built on
        // those credentials.
        AmazonCognitoSyncConfig cognitoConfig = new AmazonCognitoSyncConfig { RegionEndpoint = _CognitoIdentityRegion };
        syncManager = new CognitoSyncManager(Credentials, cognitoConfig);

        // The wipe is one-shot: the flag is deleted and saved straight away so the next launch
        // does not wipe again.
        if(PlayerPrefs.HasKey(PlayerPrefKeys.WipeData) && PlayerPrefs.GetInt(PlayerPrefKeys.WipeData) == 1)
        {
            Logger.Warning("Wiping Data!");
            syncManager.WipeData();
            PlayerPrefs.DeleteKey(PlayerPrefKeys.WipeData);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Given the Facebook Access Token, this method tells AWS to update the existing user credentials with the login info.
    /// </summary>
    public void SetFacebookCredentials(string accessToken, Action cb=null)
    {
        if (accessToken != null)
        {
            Logger.Debug("Setting facebook credentials into cognito");
            // Adding a login changes which identity the credentials resolve to, so a refresh is
            // needed before the new login takes effect.
            Credentials.AddLogin("graph.facebook.com", accessToken);
            RefreshCredentials(cb);
        }
    }

    /// <summary>
    /// AWS Credentials used to access all services
    /// </summary>
    /// <value>The credentials.</value>
    public CognitoAWSCredentials Credentials
    {
        get
        {
            if (_credentials == null)
            {
                Logger.Info("Creating credentials...", "cyan");

                // The credentials are created lazily on first access, and every later caller
                // shares this one instance.
                _credentials = new CognitoAWSCredentials(IdentityPoolId, _CognitoIdentityRegion);

                if(_credentials == null)
                {
                    Logger.Error("Oh No! credentials are null!");
                    return _credentials;
                }

                //Add a subscriber to identity change that will update the stored ID
                _credentials.IdentityChangedEvent += (sender, e) => 
                    {
                        Logger.Info("Cognito ID changed: " + e.OldIdentityId + " => " + e.NewIdentityId, "cyan");
                        _cognitoId = e.NewIdentityId;

                        // An empty old id means a first-time assignment rather than a switch, so
                        // listeners are only told when one identity replaces another.
                        if (!string.IsNullOrEmpty(e.OldIdentityId))
                        {
                            //Raise the event for sub-classes that use this info
                            RaiseIdentityChanged();
                        }
                    };

                // This seeds _cognitoId from the local cache so GetCognitoId can return a value
                // before any network round trip.
                String cachedId = _credentials.GetCachedIdentityId();
                if (!String.IsNullOrEmpty(cachedId))
                {
                    Logger.Info("Cached Cognito ID: " + cachedId, "cyan");
                    _cognitoId = cachedId;
                }
            }

            return _credentials;
        }
    }
        
    /// <summary>
    /// Amazon simple notification service client
    /// </summary>
    /// <value>The sns client.</value>
    private IAmazonSimpleNotificationService SnsClient
    {
        get
        {
            if (_snsClient == null)
            {
                Logger.Info("Creating an Sns client...", "cyan");

                // The client shares Credentials, so a login added later is used by SNS calls as
                // well.
                _snsClient = new AmazonSimpleNotificationServiceClient(Credentials, _SNSRegion);

                if (_snsClient == null)
                {
                    Logger.Info("Oh no!  sns client is null!", "cyan");
                    return _snsClient;
                }
            }

            return _snsClient;
        }
    }

    /// <summary>
    /// Subscribes to localized topics
    /// </summary>
    /// <param name="language">Language.</param>
    public void SubscribeToTopics(iLoc.Language language)
    {
        // The endpoint ARN is set only after CreatePlatformEndpointAsync succeeds, so calling this
        // before OnDeviceRegistered does nothing.
        if(_snsPlatformEndpointArn == null)
        {
            Logger.Error("No platform endpoint is set!  Have we registered device yet?");
            return;
        }

        //Put a safety check here in case someone tries to subscribe to a topic that hasn't been configured yet.
        if(!_localizedTopics.ContainsKey(language))
        {
            Logger.Warning("Could not find topic for language: "+language);
            language = iLoc.Language.English;
        }

        string desiredTopicArn = _localizedTopics[language];
        bool subscribeToDesiredTopic = true;

        // Every stored subscription that is not exactly this topic on this endpoint gets
        // unsubscribed. That leaves at most one language topic, and it also drops subscriptions
        // from an older endpoint.
        List<SubscriptionRecord> previousSubscriptions = SubscriptionRecords.Get();
        foreach(var previousSubscription in previousSubscriptions)
        {
            Logger.Debug("Detected prior subscription "+previousSubscription.subscriptionArn+" to topic "+previousSubscription.topicArn+" for endpoint "+previousSubscription.endpointArn);
            // A match needs both the topic and the endpoint; the same topic on a previous endpoint
            // is still removed.
            if(previousSubscription.topicArn == desiredTopicArn && previousSubscription.endpointArn == _snsPlatformEndpointArn)
            {
                Logger.Debug("Proper existing subscription detected");
                subscribeToDesiredTopic = false;
            }
            else
            {

                Logger.Debug("Unsubscribing "+previousSubscription.subscriptionArn);
                SnsClient.UnsubscribeAsync(previousSubscription.subscriptionArn, delegate(AmazonServiceResult<UnsubscribeRequest, UnsubscribeResponse> unsubscribeResponseObject)
                    {
                        if(unsubscribeResponseObject == null)
                        {
                            Logger.Error("Response object was null");
                            return;
                        }

                        if (unsubscribeResponseObject.Exception != null)
                        {
                            Logger.Exception(unsubscribeResponseObject.Exception);
                            return;
                        }

                        Logger.Debug("Removed subscription "+unsubscribeResponseObject.Request.SubscriptionArn);
                        // The local record is removed only after the server confirms. A failed
                        // unsubscribe keeps the record, so the next call tries again.
                        SubscriptionRecords.Remove(unsubscribeResponseObject.Request.SubscriptionArn);
                    }
                );
            }
        }

        // The subscribe request does not wait for the unsubscribes issued above, so both run at
        // the same time.
        if(subscribeToDesiredTopic)
        {
            SubscribeToTopic(_snsPlatformEndpointArn, desiredTopicArn);
        }
    }

    private void SubscribeToTopic(string platformEndpointArn, string topicArn)
    {
        SnsClient.SubscribeAsync(new SubscribeRequest()
        {
            Endpoint = platformEndpointArn,
            Protocol = "application",
            TopicArn = topicArn
        }, delegate(AmazonServiceResult<SubscribeRequest, SubscribeResponse> responseObject)
            {
                if (responseObject == null)
                {
                    Logger.Error("responseObject was null!");
                    return;
                }

                if (responseObject.Exception != null)
                {
                    Logger.Exception(responseObject.Exception);
                    return;
                }

                string subscriptionArn = responseObject.Response.SubscriptionArn;
                Logger.Debug("Subscription " + subscriptionArn + " created for endpoint " + platformEndpointArn + " on topic " + topicArn);
                // The record stores the endpoint the subscription was made for, even if the device
                // re-registered in between.
                SubscriptionRecords.Add(platformEndpointArn, topicArn, subscriptionArn);
            }
        );
    }

    /// <summary>
    /// Tells amazon we are trying to do a push notify.  Will generate a platform endpoint that is unique to this device
    /// </summary>
    private void RegisterDevice()
    {
        // Android -------------------------------------------------
        if (string.IsNullOrEmpty(GoogleConsoleProjectNumber))
        {
            Logger.Info("sender id is null", "cyan");
            return;
        }

        GCM.Register(delegate(string regId) {
            if (string.IsNullOrEmpty(regId)) {
                Logger.Error("Failed to get the registration id");
                return;
            }

            Logger.Info("Your registration Id is = " + regId, "cyan");

            _androidGcmToken = regId;
            // The token is stored before the endpoint call, so GetGcmToken returns it even if
            // endpoint creation fails.
            CreatePlatformEndpointAsync(regId, PlatformApplicationArn);

        }, new string[] { GoogleConsoleProjectNumber });
    }

    private void CreatePlatformEndpointAsync(string token, string platformApplicationArn)
    {
        SnsClient.CreatePlatformEndpointAsync(
                new CreatePlatformEndpointRequest()
                {
                    Token = token,
                    PlatformApplicationArn = platformApplicationArn
                }, delegate (AmazonServiceResult<CreatePlatformEndpointRequest, CreatePlatformEndpointResponse> createPlatformEndpointResponseObject)
                {
                    if (createPlatformEndpointResponseObject == null)
                    {
                        Logger.Error("createPlatformEndpointResponseObject was null!");
                        _snsPlatformEndpointArn = null;
                        return;
                    }

                    if (createPlatformEndpointResponseObject.Exception != null)
                    {
                        // Every failure is logged but an ArgumentNullException with the baseStream
                        // message. Failures leave any previous endpoint ARN in place.
                        if(createPlatformEndpointResponseObject.Exception is ArgumentNullException)
                        {
                            if(!createPlatformEndpointResponseObject.Exception.Message.StartsWith("Argument cannot be null.\nParameter name: baseStream"))
                            {
                                Logger.Exception(createPlatformEndpointResponseObject.Exception);
                            }
                        }
                        else
                        {
                            Logger.Exception(createPlatformEndpointResponseObject.Exception);
                        }
                        return;
                    }

                    CreatePlatformEndpointResponse response = createPlatformEndpointResponseObject.Response;
                    _snsPlatformEndpointArn = response.EndpointArn;
                    Logger.Info("Created platform endpoint " + response.EndpointArn, "cyan");

                    RaiseDeviceRegistered();
                });
    }

    public class GCM
    {
        //  unity android
        private const string CLASS_NAME = "com.amazonaws.unity.AWSUnityGCMWrapper";
        public static void Register(Action<string> OnRegisterCallback, params string[] senderId)
        {
            // This is a synchronous JNI call into the Android wrapper class and only works on an
            // Android player; the callback runs on the calling thread.
            using (AndroidJavaClass cls_playerGCM = new AndroidJavaClass(CLASS_NAME))
            {
                // Several sender ids are sent as one comma-separated string, so "123","456"
                // becomes "123,456".
                string projectNumber = String.Join(",", senderId);
                string regid = cls_playerGCM.CallStatic<string>("register", projectNumber);

                Logger.Debug("regId = " + regid);

                if (OnRegisterCallback != null)
                    OnRegisterCallback(regid);
            }
        }
    }

    /// <summary>
    /// Points to the correct amazon web service region for cognito
    /// </summary>
    /// <value>The cognito identity region.</value>
    private RegionEndpoint _CognitoIdentityRegion
    {
        // The region is resolved from the public string on each access, so a changed
        // CognitoIdentityRegion is used by clients created after the change.
        get { return RegionEndpoint.GetBySystemName(CognitoIdentityRegion); }
    }

    /// <summary>
    /// Points to the correct amazon web service region for SNS
    /// </summary>
    /// <value>The SNS region.</value>
    private RegionEndpoint _SNSRegion
    {
        get { return RegionEndpoint.GetBySystemName(SNSRegion); }
    }
}
