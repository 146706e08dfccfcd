/*
 * Holds one process-wide dictionary of named JSON objects, filled on first request from a text
 * cache and otherwise from the data shipped with the build. LoadDynamicDataFromWeb asks the remote
 * resource service for resources; those tagged remote_data supply URLs, which
 * ConfigurationConsolidator fetches and hands to OnWebRequestComplete. A downloaded dictionary is
 * checked against the shipped keys, passed to OnDataDownloaded subscribers and written to the
 * cache, but _dynamicData is not reassigned there, so GetDynamicData only reads the cached copy
 * while _dynamicData is still null. Initialize must run first, since it creates the logger every
 * other method uses.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenmeTec;

public class TTDynamicData {
    /// <summary>
    /// Key under which TextAssetCache holds the serialized dictionary: read while the in-memory
    /// copy is empty, deleted when it fails validation, rewritten after each valid download.
    /// </summary>
    const string CacheKey = "trashstash";
    
    /// <summary>
    /// Assigned only inside GetDynamicData; once non-null, every later call returns this same
    /// instance.
    /// </summary>
    static Dictionary<string, JObject> _dynamicData;
    /// <summary>
    /// Set by Initialize; while false, GetDynamicData skips the cache and uses the shipped data,
    /// and LoadDynamicDataFromWeb does nothing.
    /// </summary>
    static bool _remoteConfigurationEnabled;
    static RenmeTec.Logger _logger;
    
    public delegate void DataDownloadHandler(Dictionary<string, JObject> friendlyDictionary);
    public static event DataDownloadHandler OnDataDownloaded;

    /// <summary>
    /// The null check matters: invoking an event with no subscribers would throw a
    /// NullReferenceException.
    /// </summary>
    public static void RaiseDataDownloaded(Dictionary<string, JObject> friendlyDictionary) {
        if (OnDataDownloaded != null) {
            OnDataDownloaded(friendlyDictionary);
        }
    }
    
    /// <summary>
    /// Order matters: the logger must exist before GetDynamicData can log, and the flag must be set
    /// first or the cache would be skipped.
    /// </summary>
    public static void Initialize() {
        _logger = new RenmeTec.Logger("TTDynamicData");
        _remoteConfigurationEnabled = true;
        GetDynamicData();
    }
    
    public static Dictionary<string, JObject> GetDynamicData() {
        // Technically this is a cache - anytime someone asks for it, we will populate the
        // _dynamicData field if we're allowed to assume it isn't populated.
        if (_remoteConfigurationEnabled && _dynamicData == null) {
            // Try to populate data from the web cache.
            try {
                string cachedDynamicData = TextAssetCache.Read(CacheKey);
                if (!string.IsNullOrEmpty(cachedDynamicData)) {
                    // Malformed JSON throws here and is caught below, leaving _dynamicData null so
                    // the shipped data is used.
                    var data = JsonConvert.DeserializeObject<Dictionary<string, JObject>>(cachedDynamicData);
                    if (IsValidDynamicData(data)) {
                        _dynamicData = data;
                    } else {
                        _logger.Error("Found invalid dynamic data in the cache.  Deleting.");
                        // Removing the rejected entry stops later calls from parsing and rejecting
                        // it again.
                        TextAssetCache.Delete(CacheKey);
                    }
                }
            } catch (System.Exception ex) {
                _logger.Exception(ex);
            }
        }

        // Just in case the above failed, use the default data.
        if (_dynamicData == null) {
            // If the shipped data is also empty or malformed this stays null, the method returns
            // null, and the next call tries both sources again.
            _dynamicData = GetDefaultDynamicData();
        }

        return _dynamicData;
    }
    
    public static void LoadDynamicDataFromWeb() {
        if (_remoteConfigurationEnabled) {
            _logger.Debug("Sending Swrve request for resources");
            // The request is asynchronous: resources arrive later in OnSwrveResourcesResult, and
            // request errors go straight to the logger.
            SwrveComponent.Instance.SDK.GetUserResources(OnSwrveResourcesResult, _logger.Exception);
        } else {
            _logger.Debug("Ignoring request to get dynamic data from the web");
        }
    }

    /// <summary>
    /// Parses the shipped JSON afresh on each call, including every validation, and returns null
    /// when it is missing or malformed.
    /// </summary>
    static Dictionary<string, JObject> GetDefaultDynamicData() {
        Dictionary<string, JObject> outDict = null;
        
        string contents = GameData.GetBaseDynamicData();
        if (!string.IsNullOrEmpty(contents)) {
            try {
                outDict = JsonConvert.DeserializeObject<Dictionary<string, JObject>>(contents);
            } catch (System.Exception ex) {
                _logger.Error("Could not parse default dynamicData data, which means it must have shipped malformed!");
                _logger.Exception(ex);
            }
        } else {
            _logger.Error("There is no default dynamicData data and we need some!");
        }

        return outDict;
    }

    static void OnSwrveResourcesResult(Dictionary<string, Dictionary<string, string>> resources, string rawJson) {
        _logger.Info("OnSwrveResourcesResult() ---\n" + rawJson, "cyan");
        
        var urlSet = new HashSet<string>();
        var urlToResourceDictionary = new Dictionary<string, List<string>>();
        foreach (var kvp in resources) {
            string resourceKey = kvp.Key;
            Dictionary<string, string> fields = kvp.Value;
        
            // See if this is one of our remote "data" objects
            if (fields.ContainsKey("item_class") && fields["item_class"] == "remote_data") {
                if (!fields.ContainsKey("url")) {
                    _logger.Error("Found a resource of class remote_data that does not contain a url: " + resourceKey);
                    continue;
                }
                
                // Track the url for this resource, so we can warn if multiple resources point to the same url.
                string dynamicDataUrl = fields["url"];
                _logger.Debug("Loading resource '" + resourceKey + "' remote data from url: " + dynamicDataUrl);
                
                // The comparison ignores case, so a URL of NONE or one ending in /Empty.JSON is
                // skipped.
                if (dynamicDataUrl.ToLowerInvariant() == "none" || dynamicDataUrl.ToLowerInvariant().EndsWith("/empty.json")) {
                    _logger.Debug("Skipping download of " + dynamicDataUrl + " because it is a no-op");
                    continue;
                }
                
                if (!urlToResourceDictionary.ContainsKey(dynamicDataUrl)) {
                    urlToResourceDictionary[dynamicDataUrl] = new List<string>();
                }
                // Example: resources a and b naming the same URL give one entry with the list [a,
                // b], which is downloaded once and triggers the warning below.
                urlToResourceDictionary[dynamicDataUrl].Add(resourceKey);
            }
        }
        
        foreach (var kvp in urlToResourceDictionary) {
            string url = kvp.Key;
            List<string> urlReferences = kvp.Value;
            urlSet.Add(url);
            if (urlReferences.Count > 1) {
                _logger.Warning("Remote data at " + url + " was referred to by multiple resources: " + string.Join(", ", urlReferences.ToArray()));
            }
        }
        
        // When no resource qualifies, nothing is fetched and OnWebRequestComplete is not reached
        // for this result.
        if (urlSet.Count > 0) {
            var consolidator = new ConfigurationConsolidator(urlSet, OnWebRequestComplete);
            consolidator.Consolidate();
        }
    }
    
    static void OnWebRequestComplete(Dictionary<string, JObject> dynamicData) {
        string[] sortedKeyArr = dynamicData.Keys.ToArray();
        System.Array.Sort(sortedKeyArr);
        _logger.Debug("Processing remote dynamic data with keys: " + string.Join(", ", sortedKeyArr));

        if (IsValidDynamicData(dynamicData)) {
            // Subscribers are notified before the cache write, so a serialization or write failure
            // cannot keep the data from them.
            RaiseDataDownloaded(dynamicData);
            
            try {
                string rawJson = JsonConvert.SerializeObject(dynamicData);
                TextAssetCache.Write(rawJson, CacheKey);
            } catch(System.Exception ex) {
                _logger.Exception(ex);
            }
        } else {
            _logger.Error("Not caching remote dynamic data, because it is invalid");
        }
    }

    /// <summary>
    /// Passes when every shipped key is present, except four that may be absent; extra keys are not
    /// checked, and the loop continues after a miss so that each missing key is logged. Example:
    /// shipped keys {a, active_bundles} with remote keys {a} pass, while remote keys
    /// {active_bundles} fail and log a.
    /// </summary>
    static bool IsValidDynamicData(Dictionary<string, JObject> dynamicData) {
        bool isValid = true;
        var defaultData = GetDefaultDynamicData();
        foreach (string k in defaultData.Keys) {
            if (dynamicData.ContainsKey(k)) {
                continue;
            }
            
            // These are not always delivered
            if (k == "active_bundles"
                || k == "mission_reward_overrides"
                || k == "upgrade_cost_overrides"
                || k == "upgrade_time_overrides")
            {
               continue;
            }
            
            _logger.Error("Dynamic data is missing required key: " + k);
            isValid = false;
        }
        return isValid;
    }
}
