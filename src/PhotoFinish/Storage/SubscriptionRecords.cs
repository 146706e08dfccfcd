/*
 * Keeps a list of push subscription records as a single JSON string in PlayerPrefs. Add and Remove
 * each load the whole list with Get, change it, and write the whole list back with Set.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace PhotoFinish.Storage {
	public class SubscriptionRecord {
		public string endpointArn;
		public string topicArn;
		public string subscriptionArn;

		public SubscriptionRecord() {
		}
	}

	public class SubscriptionRecords {
		public SubscriptionRecords() {
		}

		/// <summary>
		/// Drops every record with a matching subscription ARN, duplicates included. A missing ARN
		/// simply rewrites the list unchanged.
		/// </summary>
		public static void Remove( string subscriptionArn ) {
			var records = Get();
			var newRecords = new List<SubscriptionRecord>();
			
			foreach( var r in records ) {
				if( r.subscriptionArn != subscriptionArn ) {
					newRecords.Add( r );
				}
			}
			
			Set( newRecords );
		}

		/// <summary>
		/// Duplicates are not checked, so adding the same ARN twice stores two records.
		/// </summary>
		public static void Add( string endpointArn, string topicArn, string subscriptionArn ) {
			var r = new SubscriptionRecord {
				endpointArn = endpointArn,
				topicArn = topicArn,
				subscriptionArn = subscriptionArn
			};

			var records = Get();
			records.Add( r );
			Set( records );
		}

		public static List<SubscriptionRecord> Get() {
			List<SubscriptionRecord> records = null;

			if( PlayerPrefs.HasKey( PlayerPrefKeys.SnsSubscriptionInfo ) ) {
				var subs = PlayerPrefs.GetString( PlayerPrefKeys.SnsSubscriptionInfo );
				Logger.Debug( "Loading subscription records: " + subs );

				records = JsonConvert.DeserializeObject<List<SubscriptionRecord>>( subs );
			}

			// An absent key, or JSON that deserialises to null, gives an empty list, so callers
			// never receive null.
			if( records == null ) {
				records = new List<SubscriptionRecord>();
			}

			return records;
		}

		private static void Set( List<SubscriptionRecord> records ) {
			var json = JsonConvert.SerializeObject( records );
			Logger.Debug( "Saving subscription records: " + json );

			PlayerPrefs.SetString( PlayerPrefKeys.SnsSubscriptionInfo, json );
		}
	}
}
