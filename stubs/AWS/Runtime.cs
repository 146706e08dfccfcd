// Stand-in for the AWS Mobile SDK for Unity: regions, the Unity initializer, call options and
// results, and the SDK's Android push-registration plug-in. Service calls never reach the network:
// they run against state the stand-ins keep, as a request in flight, and answer on a later frame
// (or on a worker thread when the caller does not ask for the main thread). Without a network
// (Application.internetReachability) a call answers with an exception.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Amazon.Runtime;
using UnityEngine;

namespace Amazon
{
    public class RegionEndpoint
    {
        static readonly Dictionary<string, RegionEndpoint> _regions = new Dictionary<string, RegionEndpoint>();
        public static readonly RegionEndpoint USEast1 = GetBySystemName("us-east-1");
        public static readonly RegionEndpoint USWest2 = GetBySystemName("us-west-2");

        public string SystemName { get; }
        RegionEndpoint(string systemName) { SystemName = systemName; }

        /// <summary>The region with that name; one name always gives the same region.</summary>
        public static RegionEndpoint GetBySystemName(string systemName)
        {
            lock (_regions)
            {
                if (!_regions.TryGetValue(systemName, out var region)) _regions[systemName] = region = new RegionEndpoint(systemName);
                return region;
            }
        }

        public override string ToString() { return SystemName; }
    }

    /// <summary>Service calls need the initializer on a live object, which brings their answers to the main thread.</summary>
    public static class UnityInitializer
    {
        static GameObject _host;

        public static void AttachToGameObject(GameObject gameObject) { _host = gameObject; }

        internal static void Require()
        {
            if (_host == null) throw new InvalidOperationException("UnityInitializer.AttachToGameObject must be called before a service call");
        }
    }
}

namespace Amazon.Runtime
{
    public class AsyncOptions
    {
        public bool ExecuteCallbackOnMainThread { get; set; } = true;
    }

    public class AmazonServiceResult<TRequest, TResponse>
    {
        public TRequest Request { get; }
        public TResponse Response { get; }
        public Exception Exception { get; }

        public AmazonServiceResult(TRequest request, TResponse response, Exception exception)
        {
            Request = request;
            Response = response;
            Exception = exception;
        }
    }

    internal static class ServiceCall
    {
        /// <summary>Runs the work later and hands its response, or what it threw, to the callback.</summary>
        public static void Run<TRequest, TResponse>(TRequest request, Func<TResponse> work, Action<AmazonServiceResult<TRequest, TResponse>> callback, bool onMainThread)
        {
            UnityInitializer.Require();
            Action call = () =>
            {
                TResponse response = default(TResponse);
                Exception error = null;
                try
                {
                    if (Application.internetReachability == NetworkReachability.NotReachable) throw new WebException("Unable to reach the service: no network", WebExceptionStatus.ConnectFailure);
                    response = work();
                }
                catch (Exception e) { error = e; }
                callback?.Invoke(new AmazonServiceResult<TRequest, TResponse>(request, response, error));
            };
            if (onMainThread) EngineLoop.RunOnMainThread(call);
            else Task.Run(call);
        }

        /// <summary>A stable id made from the text: the same text always gives the same id.</summary>
        public static string IdFrom(string text)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToString();
        }
    }
}
