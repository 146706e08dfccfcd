using System.IO;
using UnityEngine;

/// <summary>
/// Downloaded text kept between runs, one file per key under the persistent data path.
/// </summary>
public static class TextAssetCache {
	static string PathFor(string key) {
		return Path.Combine(Application.persistentDataPath, "cache", key + ".txt");
	}

	/// <summary>Null when nothing is cached under the key.</summary>
	public static string Read(string key) {
		string path = PathFor(key);
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	public static void Write(string text, string key) {
		Directory.CreateDirectory(Path.GetDirectoryName(PathFor(key)));
		File.WriteAllText(PathFor(key), text);
	}

	public static void Delete(string key) {
		File.Delete(PathFor(key));
	}
}
