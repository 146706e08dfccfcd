using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Experimental.Networking;

namespace DravaRio {
	[Serializable]
	public class RegistrationData {
		public string tpdid;
		public string device_name;
		public string device_model;
		public string platform;
		public string primary_id;
		public string secondary_id;

		public string ToJson() {
			return JsonUtility.ToJson(this);
		}
	}

	[Serializable]
	public class RegistrationResponse {
		public string tpdid;
		public bool test_device;
		public string message;
		public string error;
		public float duration;
	}

	/// <summary>
	/// The registration protocol's envelope: the JSON travels base64-encoded in the one field "data",
	/// both ways.
	/// </summary>
	[Serializable]
	public class TransmitRegData {
		public string data;

		public TransmitRegData() { }

		public TransmitRegData(RegistrationData regData) {
			data = Convert.ToBase64String(Encoding.UTF8.GetBytes(regData.ToJson()));
		}

		public string ToJson() {
			return JsonUtility.ToJson(this);
		}

		/// <summary>The JSON carried, or null when there is none or it is not base64.</summary>
		public string DecodedDataAsJsonString {
			get {
				if (string.IsNullOrEmpty(data)) {
					return null;
				}
				try {
					return Encoding.UTF8.GetString(Convert.FromBase64String(data));
				} catch (FormatException) {
					return null;
				}
			}
		}
	}

	/// <summary>
	/// Posts a purchase receipt to the SDK's service with the device's tpdid; the outcome is logged.
	/// </summary>
	public static class ReceiptUploader {
		const string Endpoint = "https://registration.dravario.example/v2/receipt";

		public static void PostReceipt(DravaRioSDK sdk, string transactionId, string receipt) {
			sdk.StartCoroutine(Post(sdk, transactionId, receipt));
		}

		static IEnumerator Post(DravaRioSDK sdk, string transactionId, string receipt) {
			var body = new Dictionary<string, string> { { "tpdid", sdk.Tpdid }, { "transaction_id", transactionId }, { "receipt", receipt } };
			using (UnityWebRequest request = new UnityWebRequest(Endpoint, "POST")) {
				request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
				request.downloadHandler = new DownloadHandlerBuffer();
				request.SetRequestHeader("x-api-key", sdk.AppConfig.TpApiKey);
				yield return request.Send();
				if (request.isError || request.isHttpError) {
					TPLogger.LogWarning("Receipt upload failed for " + transactionId + ": " + (request.error ?? request.downloadHandler.text));
				} else {
					TPLogger.Log("Receipt uploaded for " + transactionId);
				}
			}
		}
	}
}
