namespace SampleClassLibrary {
	/// <summary>The namespace the SDK files import; they use nothing from it.</summary>
	internal static class NamespaceMarker { }
}
