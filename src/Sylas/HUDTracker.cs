/*
 * Runs on the HUD and links it to the Behaviour on the body it shows. Each physics tick with no
 * Behaviour assigned, it checks whether this client has authority over the HUD's target body. If
 * so, it hands that body's Behaviour the chained-skill UI, icon, text and hook indicator objects.
 */
using UnityEngine;
using RoR2.UI;
using UnityEngine.UI;
using RoR2;
using Object = UnityEngine.Object;
using Unity;

namespace Sylas
{
    class HUDTracker : MonoBehaviour
    {
        public GameObject skillRoot;
        public MPEventSystemLocator mpLocator;
        public HUD hud;
        public Behaviour behaviour;
        bool hadBehaviour;
        public HGTextMeshProUGUI text;
        public RawImage iconImage;
        public GameObject hookIndicator;
        public GameObject hookOn;
        void Awake()
        {
            hud = GetComponent<HUD>();
        }
        void FixedUpdate()
        {
            if (!behaviour)
            {
                // If the linked body's Behaviour is gone, the skill UI that was linked to it is
                // hidden.
                if (hadBehaviour && skillRoot.activeInHierarchy)
                {
                    skillRoot.gameObject.SetActive(false);
                }
                // Only a body this client has authority over is linked, so each player's HUD
                // drives only their own body's UI.
                if (hud && hud.targetBodyObject && Util.HasEffectiveAuthority(hud.targetBodyObject))
                {
                    behaviour = hud.targetBodyObject.GetComponent<Behaviour>();
                    if (behaviour && skillRoot && iconImage && mpLocator)
                    {
                        hadBehaviour = true;
                        mpLocator.eventSystemProvider = hud.GetComponent<MPEventSystemProvider>();
                        behaviour.chainedRoot = skillRoot;
                        behaviour.chainedImage = iconImage;
                        behaviour.chainedText = text;
                        behaviour.hookIndicator = hookIndicator;
                        behaviour.hookOn = hookOn;

                    }
                }
            }

        }
    }
}
