/*
 * Skill state that sweeps a voidling-style laser around the character over eight seconds. The
 * muzzle root is aimed along the aim direction, a beam effect is parented to the muzzle, and the
 * root then turns two full turns about its local y axis. Every 0.2 seconds the authority fires a
 * wide single bullet along the root's forward direction. The beam effect and the looping sound are
 * removed on exit.
 */
using EntityStates;
using System;
using EntityStates.VoidMegaCrab.BackWeapon;
using RoR2;
using UnityEngine;
using EntityStates.VoidRaidCrab;
using RoR2.Audio;
using UnityEngine.Networking;

namespace Sylas
{
    class SpecialVoidling : BaseSkillState
    {
        float duration = 8f;
        AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
        /// <summary>
        /// Starts above the 0.2 second interval so the first shot fires on the first tick.
        /// </summary>
        float stopwatch = 1f;

        Transform beamMuzzleRoot;
        Transform beamMuzzle;
        GameObject effectInstance;
        LoopSoundManager.SoundLoopPtr loopPtr;
        Vector3 startingRot; Vector3 destinationRot;

        public override void OnEnter()
        {
            base.OnEnter();
            ChildLocator childLocator = GetComponent<ChildLocator>();
            beamMuzzleRoot = childLocator.FindChild("VoidlingMuzzleRoot");
            beamMuzzle = childLocator.FindChild("VoidlingMuzzle");
            beamMuzzleRoot.forward = Utils.GetForwardDirection(GetAimRay().direction);
            effectInstance = UnityEngine.Object.Instantiate(SpinBeamAttack.beamVfxPrefab, beamMuzzle.position, Quaternion.identity, beamMuzzle);
            effectInstance.transform.localRotation = Quaternion.identity;
            // The target yaw is 720 degrees past the start, which is two full turns.
            startingRot = beamMuzzleRoot.localRotation.eulerAngles; destinationRot = new Vector3(startingRot.x, startingRot.y + 720, startingRot.z);
            AkSoundEngine.PostEvent("Play_voidRaid_superLaser_start", effectInstance);
            loopPtr = LoopSoundManager.PlaySoundLoopLocal(effectInstance, SpinBeamAttack.loopSound);
        }

        void Fire()
        {
            if (base.isAuthority)
            {
                // A single ray of radius 8, reaching 400 units, at five times damage with no
                // spread, no falloff and no crit.
                BulletAttack bullet = new BulletAttack()
                {
                    stopperMask = LayerIndex.entityPrecise.mask,
                    muzzleName = "voidlingBeamMuzzle",
                    origin = beamMuzzleRoot.position,
                    aimVector = beamMuzzleRoot.forward, minSpread = 0, maxSpread = 0,
                    maxDistance = 400, bulletCount = 1, radius = 8, smartCollision = false, procCoefficient = 1f,
                    owner = base.gameObject, weapon = base.gameObject, damage = this.damageStat * 5f, damageColorIndex = DamageColorIndex.Default, damageType = DamageTypeCombo.GenericSpecial, falloffModel = BulletAttack.FalloffModel.None,
                    force = 500, tracerEffectPrefab = null, isCrit = false, HitEffectNormal = false
                };
                bullet.Fire();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            stopwatch += Time.fixedDeltaTime;
            if (stopwatch >= 0.2f)
            {
                stopwatch = 0f;
                Fire();
            }

            // Euler angles are lerped instead of rotations, because the start and end rotations
            // are identical after 720 degrees. Vector3.Lerp clamps the fraction, so the root stays
            // at the end angle once fixedAge passes duration.
            Vector3 rot = Vector3.Lerp(startingRot, destinationRot, fixedAge / duration);
            beamMuzzleRoot.localRotation = Quaternion.Euler(rot);

            if (isAuthority)
            {
                if (fixedAge >= duration) outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            LoopSoundManager.StopSoundLoopLocal(loopPtr);
            AkSoundEngine.PostEvent("Play_voidRaid_superLaser_end", base.gameObject);
            // The beam effect was parented to the muzzle, so it is destroyed here along with the
            // loop stop so neither outlives the state.
            if (effectInstance) Destroy(effectInstance);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
