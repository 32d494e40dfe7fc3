// Stand-in for KinematicCharacterController's motor: it keeps its settings; the game's CharacterMotor does the moving.
using UnityEngine;

namespace KinematicCharacterController
{
    public interface ICharacterController { }

    public class KinematicCharacterMotor : MonoBehaviour
    {
        public ICharacterController CharacterController;
        public bool playerCharacter;

        public void RebuildCollidableLayers() { }
    }
}
