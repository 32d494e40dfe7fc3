/*
 * Holds a reference to a sound-center object and has no behaviour.
 */
using UnityEngine;

namespace Sylas
{
    class AnimationEvents : MonoBehaviour
    {
        public GameObject soundCenter;
    }
}
