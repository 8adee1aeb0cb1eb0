// Stand-in for Unity's UnityEngine.Networking namespace: three scripts import it but call none of its types
// (they use WWW), so it only needs to exist.
namespace UnityEngine.Networking
{
    static class NamespaceMarker { }
}
