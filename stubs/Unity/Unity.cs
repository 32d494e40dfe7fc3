// Stand-in for Unity's `Unity` namespace: the mod only names it.
namespace Unity
{
    internal static class Namespace { }
}
