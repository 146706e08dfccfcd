// Stand-in for the AWS Mobile SDK for Unity: the Simple Notification Service client. The service is
// played here, in memory: it keeps the platform endpoints and topic subscriptions asked for and
// answers with ARNs made from what it was given. Each call first resolves the client's Cognito
// identity, as signing a request would; answers come on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CognitoIdentity;
using Amazon.Runtime;
using Amazon.SimpleNotificationService.Model;
using UnityEngine;

namespace Amazon.SimpleNotificationService.Model
{
    public class CreatePlatformEndpointRequest
    {
        public string PlatformApplicationArn { get; set; }
        public string Token { get; set; }
    }

    public class CreatePlatformEndpointResponse
    {
        public string EndpointArn { get; set; }
    }

    public class SubscribeRequest
    {
        public string TopicArn { get; set; }
        public string Protocol { get; set; }
        public string Endpoint { get; set; }
    }

    public class SubscribeResponse
    {
        public string SubscriptionArn { get; set; }
    }

    public class UnsubscribeRequest
    {
        public string SubscriptionArn { get; set; }
    }

    public class UnsubscribeResponse { }
}

namespace Amazon.SimpleNotificationService
{
    public interface IAmazonSimpleNotificationService
    {
        void CreatePlatformEndpointAsync(CreatePlatformEndpointRequest request, Action<AmazonServiceResult<CreatePlatformEndpointRequest, CreatePlatformEndpointResponse>> callback);
        void SubscribeAsync(SubscribeRequest request, Action<AmazonServiceResult<SubscribeRequest, SubscribeResponse>> callback);
        void UnsubscribeAsync(string subscriptionArn, Action<AmazonServiceResult<UnsubscribeRequest, UnsubscribeResponse>> callback);
    }

    public class AmazonSimpleNotificationServiceClient : IAmazonSimpleNotificationService
    {
        static readonly Dictionary<string, string> _endpoints = new Dictionary<string, string>();
        static readonly Dictionary<string, (string topic, string endpoint)> _subscriptions = new Dictionary<string, (string, string)>();

        static AmazonSimpleNotificationServiceClient()
        {
            EngineLoop.Resetting += () => { lock (_endpoints) { _endpoints.Clear(); _subscriptions.Clear(); } };
        }

        /// <summary>Stand-in only: the subscriptions the service keeps (subscription ARN, topic ARN, endpoint ARN).</summary>
        public static List<(string arn, string topic, string endpoint)> Subscriptions
        {
            get { lock (_endpoints) return _subscriptions.Select(s => (s.Key, s.Value.topic, s.Value.endpoint)).ToList(); }
        }

        readonly CognitoAWSCredentials _credentials;
        public RegionEndpoint Region { get; }

        public AmazonSimpleNotificationServiceClient(CognitoAWSCredentials credentials, RegionEndpoint region)
        {
            _credentials = credentials;
            Region = region;
        }

        /// <summary>The endpoint of that application and device token; asking again gives the same endpoint.</summary>
        public void CreatePlatformEndpointAsync(CreatePlatformEndpointRequest request, Action<AmazonServiceResult<CreatePlatformEndpointRequest, CreatePlatformEndpointResponse>> callback)
        {
            Call(request, () =>
            {
                Require(request.PlatformApplicationArn, "PlatformApplicationArn");
                Require(request.Token, "Token");
                var arn = request.PlatformApplicationArn.Replace(":app/", ":endpoint/") + "/" + ServiceCall.IdFrom(request.PlatformApplicationArn + "/" + request.Token);
                _endpoints[arn] = request.Token;
                return new CreatePlatformEndpointResponse { EndpointArn = arn };
            }, callback);
        }

        /// <summary>Subscribes the endpoint to the topic; an existing subscription of the two is answered again.</summary>
        public void SubscribeAsync(SubscribeRequest request, Action<AmazonServiceResult<SubscribeRequest, SubscribeResponse>> callback)
        {
            Call(request, () =>
            {
                Require(request.TopicArn, "TopicArn");
                Require(request.Protocol, "Protocol");
                Require(request.Endpoint, "Endpoint");
                if (request.Protocol == "application" && !_endpoints.ContainsKey(request.Endpoint))
                    throw new InvalidOperationException("NotFound: Endpoint does not exist: " + request.Endpoint);
                var arn = _subscriptions.FirstOrDefault(s => s.Value == (request.TopicArn, request.Endpoint)).Key;
                if (arn == null) _subscriptions[arn = request.TopicArn + ":" + Guid.NewGuid()] = (request.TopicArn, request.Endpoint);
                return new SubscribeResponse { SubscriptionArn = arn };
            }, callback);
        }

        /// <summary>Removes the subscription; one that is already gone is no error.</summary>
        public void UnsubscribeAsync(string subscriptionArn, Action<AmazonServiceResult<UnsubscribeRequest, UnsubscribeResponse>> callback)
        {
            Call(new UnsubscribeRequest { SubscriptionArn = subscriptionArn }, () =>
            {
                Require(subscriptionArn, "SubscriptionArn");
                _subscriptions.Remove(subscriptionArn);
                return new UnsubscribeResponse();
            }, callback);
        }

        void Call<TRequest, TResponse>(TRequest request, Func<TResponse> work, Action<AmazonServiceResult<TRequest, TResponse>> callback)
        {
            ServiceCall.Run(request, () =>
            {
                _credentials.Resolve();
                lock (_endpoints) return work();
            }, callback, true);
        }

        static void Require(string value, string name)
        {
            if (string.IsNullOrEmpty(value)) throw new ArgumentException("InvalidParameter: " + name + " is required", name);
        }
    }
}
