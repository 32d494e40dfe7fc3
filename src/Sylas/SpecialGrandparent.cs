/*
 * Attaches a Grandparent sun to the caster for 10 seconds and makes the caster immune to overheat
 * while it lasts. The server creates the sun, sets the caster as owner, divides its cycle interval
 * by attack speed and network-spawns it on the caster. OnExit clears the flag and destroys the
 * sun.
 */
using EntityStates;
using RoR2;
using R2API;
using UnityEngine;
using UnityEngine.Networking;

namespace Sylas
{
    internal class SpecialGrandparent : BaseSkillState
    {
        private float duration = 10f;
        private GameObject sunInstance;

        public override void OnEnter()
        {
            base.OnEnter();
            base.PlayAnimation("Gesture, Override", "Warcry", "Special", 0.6f, 0f);

            // The flag is set on every peer and removed in OnExit.
            base.characterBody.bodyFlags |= CharacterBody.BodyFlags.OverheatImmune;

            if (NetworkServer.active)
            {
                sunInstance = GameObject.Instantiate(Prefabs.grandparentSun, base.transform.position, Quaternion.identity);
                sunInstance.GetComponent<GenericOwnership>().ownerObject = base.gameObject;
                // Higher attack speed shortens the cycle, e.g. attack speed 2 halves it.
                sunInstance.GetComponent<GrandParentSunController>().cycleInterval /= base.attackSpeedStat;
                sunInstance.GetComponent<NetworkedBodyAttachment>().AttachToGameObjectAndSpawn(base.gameObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.characterBody.bodyFlags &= ~CharacterBody.BodyFlags.OverheatImmune;
            // sunInstance is only assigned on the server, so clients skip the destroy.
            if (sunInstance) GameObject.Destroy(sunInstance);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
