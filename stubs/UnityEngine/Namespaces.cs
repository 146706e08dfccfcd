// Stand-in for the Unity engine: namespaces the game imports but whose contents it does not use.
// A namespace exists for other assemblies only through a type in it.
namespace UnityEngine.UI { internal static class NamespaceMarker { } }
