using System;
using Newtonsoft.Json;
using UnityEngine.Experimental.Networking;

/// <summary>
/// Web calls that answer JSON: the response is parsed into T and handed to the success callback;
/// a failed request, an error status or an unreadable body goes to the failure callback.
/// </summary>
public static class TTWebApi {
	public static void Get<T>(string url, Action<T> onSuccess, Action onFailure) {
		UnityWebRequest request = UnityWebRequest.Get(url);
		request.SendWebRequest().completed += op => {
			T result;
			if (request.isError || request.isHttpError) {
				Logger.Warning("GET " + url + " failed: " + (request.error ?? request.responseCode.ToString()));
				if (onFailure != null) onFailure();
				return;
			}
			try {
				result = JsonConvert.DeserializeObject<T>(request.downloadHandler.text);
			} catch (JsonException e) {
				Logger.Warning("GET " + url + " answered unreadable JSON: " + e.Message);
				if (onFailure != null) onFailure();
				return;
			}
			if (onSuccess != null) onSuccess(result);
		};
	}
}
