/*
 * Drains nearby enemies for 10 seconds as the Dunestrider power. A tether VFX object is created on
 * entering and parented to the caster. Every 0.2 s Tick finds living enemy entities within 25 m,
 * points the tethers at them and, on the server, deals bleeding damage and heals the caster.
 * OnExit removes the tether and stops the looping sound whose ID was kept from OnEnter.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using EntityStates.ClayBoss;
using RoR2;
using R2API;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;

namespace Sylas
{
    internal class SpecialDunestrider : BaseSkillState
    {
        private float duration = 10f;

        /// <summary>
        /// Playing ID of the enter sound, kept so OnExit can stop it.
        /// </summary>
        private uint ID;
        private TeamMask mask;
        private SphereSearch sphereSearch = new SphereSearch();
        /// <summary>
        /// Starts at 1 so the first FixedUpdate already passes the 0.2 s threshold and ticks at
        /// once.
        /// </summary>
        private float stopwatch = 1f;
        /// <summary>
        /// Both lists are reused and cleared at the start of each tick, so the tethers only show
        /// current targets.
        /// </summary>
        private List<HurtBox> hurtboxes = new List<HurtBox>();
        private List<Transform> transforms = new List<Transform>();
        private TetherVfxOrigin tetherVfxOrigin;

        public override void OnEnter()
        {
            base.OnEnter();
            base.PlayAnimation("Gesture, Override", "Warcry", "Special", 0.6f, 0f);

            ID = Util.PlayAttackSpeedSound(Recover.enterSoundString, base.gameObject, base.attackSpeedStat);
            Util.PlaySound(Recover.beginMulchSoundString, base.gameObject);
            mask = TeamMask.GetEnemyTeams(base.GetTeam());
            // Plain Instantiate, so each peer makes its own tether; parenting to the caster makes
            // it follow.
            tetherVfxOrigin = UnityEngine.Object.Instantiate<GameObject>(Prefabs.dunestriderTetherVFX, FindModelChild("center").position, Quaternion.identity).GetComponent<TetherVfxOrigin>();
            tetherVfxOrigin.transform.parent = base.transform;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            stopwatch += Time.fixedDeltaTime;  
            if (stopwatch >= 0.2f)
            {
                // Reset to 0 rather than reduced by 0.2, so any time past the threshold is dropped
                // each tick.
                stopwatch = 0f;
                Tick();
            }

            if (base.isAuthority && base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Tick()
        {
            hurtboxes.Clear();
            transforms.Clear();

            SearchForTargets(hurtboxes);
            if (hurtboxes.Count > 0)
            {
                DamageTargets();
            }

            // With no targets the empty list clears the tethers.
            if (tetherVfxOrigin)
            {
                tetherVfxOrigin.SetTetheredTransforms(transforms);
            }
        }

        /// <summary>
        /// Keeps enemy-team hurtboxes, nearest first, one per entity and only live ones, copies
        /// them into dest, then clears the candidates so the shared search can be reused.
        /// </summary>
        protected void SearchForTargets(List<HurtBox> dest)
        {
            this.sphereSearch.mask = LayerIndex.entityPrecise.mask;
            this.sphereSearch.origin = this.transform.position;
            this.sphereSearch.radius = 25f;
            this.sphereSearch.queryTriggerInteraction = QueryTriggerInteraction.UseGlobal;
            this.sphereSearch.RefreshCandidates();
            this.sphereSearch.FilterCandidatesByHurtBoxTeam(mask);
            this.sphereSearch.OrderCandidatesByDistance();
            this.sphereSearch.FilterCandidatesByDistinctHurtBoxEntities();
            this.sphereSearch.FilterByLiveEntities();
            this.sphereSearch.GetHurtBoxes(dest);
            this.sphereSearch.ClearCandidates();
        }

        private void DamageTargets()
        {
            foreach (var target in this.hurtboxes)
            {
                var body = target.healthComponent.body;
                // Tethers aim at the body's core transform and fall back to the hurtbox's own
                // transform.
                var targetTransform = (body != null) ? body.coreTransform : null;
                if (targetTransform == null)
                {
                    targetTransform = target.transform;
                }
                transforms.Add(targetTransform);
                
                // Search and tethers run on every peer; damage and healing only on the server.
                if (NetworkServer.active)
                {
                    DamageInfo damageInfo = new DamageInfo();
                    damageInfo.attacker = base.gameObject;
                    damageInfo.inflictor = base.gameObject;
                    damageInfo.position = targetTransform.position;
                    damageInfo.crit = base.RollCrit();
                    // Example: damageStat 20 gives 8 per tick at five ticks a second, and each hit
                    // heals the caster 4, half of that damage value.
                    damageInfo.damage = this.damageStat * 0.4f;
                    damageInfo.damageColorIndex = DamageColorIndex.Default;
                    damageInfo.force = UnityEngine.Vector3.zero;
                    damageInfo.procCoefficient = 1f;
                    damageInfo.damageType = (DamageType.BleedOnHit | DamageTypeCombo.Generic);
                    damageInfo.procChainMask = default(ProcChainMask);
                    target.healthComponent.TakeDamage(damageInfo);

                    // The heal runs once per target hit, so more targets in range heal more.
                    healthComponent.Heal(damageInfo.damage * 0.5f, default(ProcChainMask), true);
                }
            }
        }

        public override void OnExit()
        {
            if (tetherVfxOrigin)
            {
                Destroy(tetherVfxOrigin.gameObject);
            }

            AkSoundEngine.StopPlayingID(ID);
            Util.PlaySound(Recover.stopMulchSoundString, base.gameObject);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
