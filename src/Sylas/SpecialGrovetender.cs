/*
 * Fires one Grovetender hook at each enemy within 50 m as the Grovetender power. On the authority
 * a sphere search around the model's center child collects one hurtbox per enemy entity, nearest
 * first. A hook projectile is then fired from the center toward each, with that hurtbox's object
 * passed as the projectile target. The state ends after a fixed 0.6 s.
 */
using EntityStates;
using RoR2;
using R2API;
using UnityEngine;
using RoR2.Projectile;

namespace Sylas
{
    internal class SpecialGrovetender : BaseSkillState
    {
        /// <summary>
        /// Not scaled by attack speed.
        /// </summary>
        private float duration = 0.6f;

        public override void OnEnter()
        {
            base.OnEnter();
            base.PlayAnimation("Gesture, Override", "Warcry", "Special", duration, 0f);
            AkSoundEngine.PostEvent(EntityStates.GravekeeperBoss.FireHook.soundString, base.gameObject);

            // Projectiles are fired from the authority through ProjectileManager; other peers only
            // play the animation and sound.
            if (base.isAuthority)
            {
                var center = FindModelChild("center");
                var search = new SphereSearch
                {
                    radius = 50f,
                    mask = LayerIndex.entityPrecise.mask
                };

                var team = TeamMask.GetEnemyTeams(base.GetTeam());
                search.origin = center.position;
                search.RefreshCandidates();
                search.FilterCandidatesByHurtBoxTeam(team);
                search.FilterCandidatesByDistinctHurtBoxEntities();
                search.OrderCandidatesByDistance();

                // No cap on the count: eight enemies in range give eight hooks, each dealing 3x
                // damageStat; -1 leaves the projectile's own speed in place.
                foreach (var target in search.GetHurtBoxes())
                {
                    ProjectileManager.instance.FireProjectile(
                        Prefabs.Load<GameObject>("RoR2/Base/Gravekeeper/GravekeeperHookProjectileSimple.prefab"),
                        center.position,
                        Quaternion.LookRotation((target.transform.position - center.position).normalized),
                        gameObject,
                        damageStat * 3f,
                        EntityStates.GravekeeperBoss.FireHook.projectileForce,
                        RollCrit(),
                        DamageColorIndex.Default,
                        target.gameObject,
                        -1f,
                        DamageTypeCombo.GenericSpecial
                        );
                }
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
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
