/// <summary>
/// The version of this build: the store's build number and the version people see.
/// </summary>
public static class CurrentBundleVersion {
	public static readonly int buildNumber = 1;
	public static readonly string version = "1.0";
}
