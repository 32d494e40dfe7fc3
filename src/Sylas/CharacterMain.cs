/*
 * Declares an empty subclass that runs the game's generic main character state with nothing
 * changed.
 */
using EntityStates;

namespace Sylas
{
    internal class CharacterMain : GenericCharacterMain
    {
    }
}
