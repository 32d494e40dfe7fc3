// Stand-in for Decalicious, the game's decal library: the mod only names its namespace.
namespace Decalicious
{
    internal static class Namespace { }
}
