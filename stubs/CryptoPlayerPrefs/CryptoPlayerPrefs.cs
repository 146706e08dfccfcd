// Stand-in for the CryptoPlayerPrefs plug-in (encrypted PlayerPrefs). Values are kept in PlayerPrefs
// under a prefixed key, unencrypted.
using UnityEngine;

public static class CryptoPlayerPrefs
{
    const string Prefix = "crypto.";
    public static bool HasKey(string key) { return PlayerPrefs.HasKey(Prefix + key); }
    public static int GetInt(string key, int defaultValue = 0) { return PlayerPrefs.GetInt(Prefix + key, defaultValue); }
    public static float GetFloat(string key, float defaultValue = 0f) { return PlayerPrefs.GetFloat(Prefix + key, defaultValue); }
    public static void SetInt(string key, int value) { PlayerPrefs.SetInt(Prefix + key, value); }
    public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(Prefix + key, value); }
}
