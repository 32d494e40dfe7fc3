/*
 * Skill state that fires fifteen waves of two missiles, one from each back-weapon muzzle, using
 * the void devastator's missile prefab, sounds and force. A FixedUpdate timer fires a wave each
 * interval, and the interval shrinks with attack speed. Projectiles spawn only on the authority
 * while muzzle flashes play everywhere, and the authority returns to the main state once the wave
 * count reaches the limit.
 */
using EntityStates;
using EntityStates.VoidMegaCrab.BackWeapon;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using EntityStates.VoidMegaCrab;

namespace Sylas
{
    class SpecialVoidDevastator : BaseSkillState
    {
        float damageCoefficient = 1.5f;
        private float durationBetweenMissiles;
        private float missileTimer;
        private int missileWaveCount;
        private int maxMissileWaves = 15;

        public override void OnEnter()
        {
            base.OnEnter();

            // Higher attack speed shortens the gap: at attackSpeedStat 2 the interval is half the
            // base.
            this.durationBetweenMissiles = FireVoidMissiles.baseDurationBetweenMissiles / this.attackSpeedStat;
            Util.PlaySound(FireVoidMissiles.enterSoundString, base.gameObject);
        }

        private void FireMissile()
        {
            // The count rises on every instance, but only the authority acts on it to end the
            // state.
            this.missileWaveCount++;

            if (FireVoidMissiles.muzzleEffectPrefab)
            {
                EffectManager.SimpleMuzzleFlash(FireVoidMissiles.muzzleEffectPrefab, base.gameObject, "devastatorMuzzleR", false);
                EffectManager.SimpleMuzzleFlash(FireVoidMissiles.muzzleEffectPrefab, base.gameObject, "devastatorMuzzleL", false);
            }

            if (base.isAuthority)
            {
                Transform leftMuzzle = base.FindModelChild(FireVoidMissiles.leftMuzzleString);
                Transform rightMuzzle = base.FindModelChild(FireVoidMissiles.rightMuzzleString);

                Ray aimRay = base.GetAimRay();
                // If a muzzle is missing, the shot reuses the previous ray, which starts out as
                // the aim ray.
                if (leftMuzzle != null)
                    aimRay = new Ray(leftMuzzle.position, leftMuzzle.forward);

                // Each missile deals 1.5 times damage and rolls its own crit.
                ProjectileManager.instance.FireProjectile(FireVoidMissiles.projectilePrefab, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, this.damageStat * damageCoefficient, FireVoidMissiles.force, base.RollCrit(), DamageColorIndex.Default, null, -1f, DamageTypeCombo.GenericSpecial);

                if (rightMuzzle != null)
                    aimRay = new Ray(rightMuzzle.position, rightMuzzle.forward);

                ProjectileManager.instance.FireProjectile(FireVoidMissiles.projectilePrefab, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, this.damageStat * damageCoefficient, FireVoidMissiles.force, base.RollCrit(), DamageColorIndex.Default, null, -1f, DamageTypeCombo.GenericSpecial);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            this.missileTimer += Time.fixedDeltaTime;
            if (this.missileTimer >= this.durationBetweenMissiles)
            {
                // Resetting to zero instead of subtracting drops any leftover time, so a wave
                // never fires twice in one tick.
                this.missileTimer = 0f;
                this.FireMissile();
            }

            if (base.isAuthority && this.missileWaveCount >= maxMissileWaves)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
