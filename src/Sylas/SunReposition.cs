/*
 * On start, places the object upPos units above its parent's origin.
 */
using UnityEngine;
namespace Sylas
{
    class SunRepos : MonoBehaviour
    {
        public float upPos = 50f;
        void Start()
        {
            transform.localPosition = Vector3.up * upPos;
        }
    }
}
