/*
 * Runs on an orb effect. On start, if the owner has a Behaviour, it spawns a chain line as a child
 * that runs from the orb to the owner's left hand. The line uses the current skin's material and
 * colour, or chainColor during an elite state, and is destroyed when this object is.
 */
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;
namespace Sylas
{
    class OrbEffectTracker : MonoBehaviour
    {
        public GameObject owner;
        GameObject lineEffect;
        void Start()
        {
            if (owner)
            {
                Behaviour behaviour = owner.GetComponent<Behaviour>();
                if (behaviour)
                {
                    lineEffect = Object.Instantiate(Prefabs.chainHookEffect, transform.position, Quaternion.identity, transform);
                    bool baseSkin = behaviour.characterBody.skinIndex == 0;
                    var lr = lineEffect.GetComponent<LineRenderer>();
                    // Skin index 0 uses the first hook material and colour; any other skin uses
                    // the second.
                    lr.material = (baseSkin ? Prefabs.chainHookMat0 : Prefabs.chainHookMat1);
                    lr.startColor = baseSkin ? new Color32(255, 55, 96, 255) : new Color32(255, 145, 55, 255);
                    if (behaviour.currentElite != Behaviour.Elite.None)
                    {
                        lr.startColor = behaviour.chainColor;
                    }
                    // The end colour copies the final start colour, so the line has one solid
                    // tint.
                    lr.endColor = lr.startColor;
                    lineEffect.GetComponent<LineBetweenTransforms>().transformNodes = new Transform[]
                    {
                    transform,
                    behaviour.childLocator.FindChild("hand.l")
                    };
                }
            }
        }

        private void OnDestroy()
        {
            if (lineEffect)
            {
                Destroy(lineEffect);
            }
        }
    }
}
