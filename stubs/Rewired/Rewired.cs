// Stand-in for Rewired, the game's input library: the mod only names its namespace.
namespace Rewired
{
    internal static class Namespace { }
}
