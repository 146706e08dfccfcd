using UnityEngine;
using System;
using PhotoFinish;

public class LocalizationKey {

	string _key = null;

	// construction functions
	public LocalizationKey(string key) {  
		// Keys are lower-cased to match the lower-cased keys in iLoc dictionaries; null becomes
		// empty.
		if ( !string.IsNullOrEmpty(key) ) {
			_key = key.ToLower();
		}
		else {
			_key = string.Empty;
		}
	}

	// to string function
	public override string ToString() {
		return _key;
	}
	
	// IMPLICIT CAST OPERATORS
	// from string to LocalizationKey
	public static implicit operator LocalizationKey(string key) {
		return new LocalizationKey(key);
	}
	// from LocalizationKey to string
	public static implicit operator string(LocalizationKey key) {
		// A null LocalizationKey throws here, because ToString is called on it.
		return key.ToString();
	}

}
