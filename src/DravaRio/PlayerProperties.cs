/*
 * Holds the player's known properties, keyed by enum, and free-form custom properties. Each set is
 * saved as JSON under its own PlayerPrefs key. Both are merged into one dictionary keyed by
 * analytics names for the trackers.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace DravaRio {
	/// <summary>
	/// The player's known and custom properties, kept in PlayerPrefs.
	/// </summary>
	public class PlayerProperties {
		public enum KnownProperties { FirstName, LastName, Email, Gender, Age }
		public enum PlayerGenders { Male, Female, Other }

		/// <summary>The name each known property goes by in analytics.</summary>
		public static readonly Dictionary<KnownProperties, string> KnownPropertiesMap = new Dictionary<KnownProperties, string> {
			{ KnownProperties.FirstName, "first_name" }, { KnownProperties.LastName, "last_name" }, { KnownProperties.Email, "email" },
			{ KnownProperties.Gender, "gender" }, { KnownProperties.Age, "age" }
		};

		const string KnownKey = "dravario.sdk.known_properties";
		const string CustomKey = "dravario.sdk.custom_properties";

		public Dictionary<KnownProperties, string> knownProperties = new Dictionary<KnownProperties, string>();
		public Dictionary<string, string> customProperties = new Dictionary<string, string>();

		/// <summary>Adds the saved properties; a value already set in memory is kept.</summary>
		public void LoadPersistedPlayerProperties() {
			Merge(knownProperties, KnownKey);
			Merge(customProperties, CustomKey);
		}

		/// <summary>
		/// A missing key reads as "{}", so a first load adds nothing; saved entries fill only keys
		/// absent in memory, so values set before loading win over stored ones.
		/// </summary>
		static void Merge<T>(Dictionary<T, string> into, string key) {
			foreach (KeyValuePair<T, string> saved in JsonConvert.DeserializeObject<Dictionary<T, string>>(PlayerPrefs.GetString(key, "{}"))) {
				if (!into.ContainsKey(saved.Key)) {
					into[saved.Key] = saved.Value;
				}
			}
		}

		/// <summary>
		/// Each persist call replaces the whole saved set with the one in memory, so entries
		/// removed from memory also vanish from storage.
		/// </summary>
		public void PersistKnowProperties() {
			PlayerPrefs.SetString(KnownKey, JsonConvert.SerializeObject(knownProperties));
		}

		public void PersistCustomProperties() {
			PlayerPrefs.SetString(CustomKey, JsonConvert.SerializeObject(customProperties));
		}

		/// <summary>Every property by its analytics name.</summary>
		internal Dictionary<string, string> ToDictionary() {
			// Known properties are renamed through KnownPropertiesMap, then custom entries are
			// copied over them, so a custom key "email" overwrites the known Email value.
			var all = knownProperties.ToDictionary(p => KnownPropertiesMap[p.Key], p => p.Value);
			foreach (KeyValuePair<string, string> p in customProperties) {
				all[p.Key] = p.Value;
			}
			return all;
		}
	}
}
