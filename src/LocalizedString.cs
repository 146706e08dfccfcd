using System;

using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The converter makes the object serialize as a plain JSON string instead of an object.
/// </summary>
[JsonConverter(typeof(LocalizedStringConverter))]
public class LocalizedString {
	
	string _localizedString = null;
	
	// construction functions
	public LocalizedString(string localizedString) {  
		_localizedString = localizedString;
	}
	
	// to string function
	public override string ToString() {
		return _localizedString;
	}
	
	// functions to access std string functions from LocalizedString class
	public LocalizedString ToUpper() {
		return new LocalizedString(_localizedString.ToUpper());
	}
	
	public LocalizedString ToLower() {
		return new LocalizedString(_localizedString.ToLower());
	}
	
	// IMPLICIT CAST OPERATORS 
	// from LocalizedString to string
	public static implicit operator string(LocalizedString ls) {
		// A null LocalizedString throws on conversion.
		return ls.ToString();
	}
	/// <summary>
	/// The right-hand side is appended as-is and is not translated; a null rhs throws.
	/// </summary>
	public static LocalizedString operator+(LocalizedString lhs, object rhs) {
		return new LocalizedString(lhs.ToString()+rhs.ToString());
	}
	
}


public class LocalizedStringConverter : JsonConverter {
	
	// write to json
	public override void WriteJson(JsonWriter writer, 
								   object value, JsonSerializer serializer) {
		writer.WriteValue(value.ToString());
	}
	
	// read from json
	public override object ReadJson(JsonReader reader, 
									Type objectType, object existingValue, JsonSerializer serializer) {
		// A JSON null reads as null; any other token but a string throws.
		if (reader.TokenType == JsonToken.Null)
			return null;
		if (reader.TokenType != JsonToken.String)
			throw new JsonSerializationException();
		
		string str = serializer.Deserialize<string>(reader);
		return new LocalizedString(str);
	}
	
	// can convert
	public override bool CanConvert(Type objectType) {
		if (objectType == typeof(LocalizedString))
			return true;
		return false;
	}

}
