/*
 * Dash, hook and follow-up attack states for the utility skill. Utility dashes along the input
 * direction for behaviour's dash duration and then waits for a second press, which sends the
 * Weapon machine into UtilityHook. UtilityHook fires a hook projectile and, once behaviour reports
 * a hit, pulls the character toward behaviour.hookPos. Arriving at an enemy chains into
 * UtilitySlam if behaviour marks it airborne, otherwise UtilityAttack; arriving at a non-enemy
 * point pushes the character onward. Behaviour is the shared state: these states read its speeds
 * and timings and toggle its hook flags.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Rewired;
using static Sylas.Behaviour;
using UnityEngine.Networking;
using System;
using System.Linq;

namespace Sylas
{
    class Utility : BaseSkillState
    {
        Vector3 direction;
        Behaviour behaviour;
        AnimationCurve curve = AnimationCurve.EaseInOut(0, 1, 1, 0);
        /// <summary>
        /// Makes the end-of-window recharge and the Body machine switch happen only once.
        /// </summary>
        bool recharged;
        /// <summary>
        /// Keeps the icon replaced during the dash so OnExit can put it back.
        /// </summary>
        Sprite ogSprite;
        EntityStateMachine bodyMachine;
        float duration
        {
            get
            {
                return behaviour.dashDuration;
            }
        }
        float inputWaitDuration
        {
            get
            {
                return behaviour.dashInputWaitDuration;
            }
        }
        float speedMult
        {
            get
            {
                // Never below 1, so a speed under base leaves the dash unchanged; at moveSpeed
                // 10.5 over a base of 7 it is 1.5.
                return Math.Max(1f, base.characterBody.moveSpeed / base.characterBody.baseMoveSpeed);
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            this.behaviour = GetComponent<Behaviour>();
            this.behaviour.inDashInputWait = true;
            behaviour.EnableHook();
            if (isAuthority) base.characterBody.isSprinting = true;
            // With no move input, the dash goes the way the character faces.
            direction = base.inputBank.moveVector == Vector3.zero ? base.characterDirection.forward : base.inputBank.moveVector;
            if (isAuthority) base.SmallHop(base.characterMotor, 0);
            base.PlayAnimation("Body", "Dash", "Utility", this.duration, 0);
            AkSoundEngine.PostEvent("Play_Sylas_Dash", base.gameObject);
            // Only the authority swaps the icon, and only the authority restores it in OnExit.
            if (base.isAuthority) { ogSprite = activatorSkillSlot.skillDef.icon; activatorSkillSlot.skillDef.icon = Prefabs.utility2; }
            bodyMachine = EntityStateMachine.FindByCustomName(base.gameObject, "Body");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Runs once at the end of the wait window on every instance: the utility recharge
            // advances by 3, and the authority parks the Body machine in Idle. This block runs
            // before the exit check below, so recharged is already true when OnExit returns Body
            // to main.
            if (fixedAge >= duration + inputWaitDuration)
            {
                if (!recharged)
                {
                    recharged = true;
                    skillLocator.utility.RunRecharge(3);
                    if (isAuthority) bodyMachine.SetNextState(new Idle());
                }                
            }
            if (isAuthority)
            {
                if (fixedAge <= duration)
                {
                    base.characterMotor.velocity = Vector3.zero;
                    // Velocity is zeroed and all movement comes from rootMotion. The EaseInOut
                    // curve goes from 1 at the start to 0 at the end, so the dash begins at full
                    // speed and slows to a stop.
                    base.characterMotor.rootMotion += direction * this.behaviour.dashSpeed * speedMult * curve.Evaluate(fixedAge / duration) * Time.fixedDeltaTime;
                }
                // A second press only counts after 0.3 seconds, so an early press is ignored.
                if (fixedAge >= 0.3f && base.inputBank.skill3.justPressed)
                {
                    EntityStateMachine.FindByCustomName(base.gameObject, "Weapon").SetNextState(new UtilityHook());
                    this.outer.SetNextStateToMain();
                }
                if (fixedAge >= this.duration + inputWaitDuration) this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            behaviour.DisableHook(); behaviour.inDashInputWait = false;
            if (isAuthority)
            {
                activatorSkillSlot.skillDef.icon = ogSprite;
                if (recharged)
                    bodyMachine.SetNextStateToMain();
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }

    /// <summary>
    /// Throws the hook and, once behaviour.hooked becomes true, pulls the character to the hook
    /// point; clearing behaviour.hooked on entry keeps an earlier hook from carrying over.
    /// </summary>
    class UtilityHook : BaseSkillState
    {
        Behaviour behaviour;
        bool hooked;
        float duration = 0.8f;
        /// <summary>
        /// The pull limit is counted from entering the state, not from the hook hit.
        /// </summary>
        float maxDashDuration = 1.2f;
        CameraTargetParams.AimRequest request;

        float speedMult
        {
            get
            {
                return Math.Max(1f, this.moveSpeedStat / base.characterBody.baseMoveSpeed);
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            this.behaviour = GetComponent<Behaviour>();
            behaviour.hooked = false;
            PlayAnimation("Gesture, Override", "Hook", "Utility", this.duration, 0);
            if (base.isAuthority)
            {
                Ray ray = base.GetAimRay();
                // The hook deals twice damage with no force and adds a one second stun.
                ProjectileManager.instance.FireProjectile(Prefabs.dashHookProjectile, ray.origin,
                    UnityEngine.Quaternion.LookRotation(ray.direction), base.gameObject, this.damageStat * 2f, 0f, base.RollCrit(),
                    DamageColorIndex.Default, null, -1f, DamageTypeCombo.GenericUtility | DamageType.Stun1s);
            }
            AkSoundEngine.PostEvent("Play_Sylas_Hook_Cast", base.gameObject);
            // This camera aim request is held until OnExit disposes it.
            request = this.cameraTargetParams.RequestAimType(CameraTargetParams.AimType.Aura);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Zeroing the utility recharge every tick holds its cooldown at the start for the
            // whole hook.
            base.skillLocator.utility.rechargeStopwatch = 0f;
            if (behaviour.hooked)
            {
                // The local hooked flag makes the pull animation, the sound and the server-only
                // two second fall-damage immunity happen only once.
                if (!hooked)
                {
                    hooked = true;
                    PlayCrossfade("Body", "HitDash", "Utility", 0.45f, 0.12f);
                    AkSoundEngine.PostEvent("Play_Sylas_Hook_Dash_Cast", base.gameObject);
                    if (NetworkServer.active) characterBody.AddTimedBuff(JunkContent.Buffs.IgnoreFallDamage, 2f);
                }
                Vector3 dir = (behaviour.hookPos - base.transform.position).normalized;
                base.characterDirection.forward = Utils.GetForwardDirection(dir);
                if (isAuthority)
                {
                    base.characterMotor.velocity = Vector3.zero;
                    base.characterMotor.rootMotion += dir * behaviour.hookDashSpeed * speedMult * Time.fixedDeltaTime;
                    // Inside minDist an enemy hook chains into the slam if airborne, or the spin
                    // attack if not. Otherwise extra velocity of hookPush times speedMult carries
                    // the character past the point as the state returns to main.
                    if (Vector3.Distance(transform.position, behaviour.hookPos) <= behaviour.minDist)
                    {
                        if (behaviour.enemyHook) outer.SetNextState(behaviour.enemyHookAirborne ? new UtilitySlam() : new UtilityAttack());
                        else
                        {
                            base.characterMotor.velocity += dir * behaviour.hookPush * speedMult;
                            outer.SetNextStateToMain();
                        }
                    }
                    // The pull ends at 1.2 seconds even if hookPos was not reached.
                    if (fixedAge >= maxDashDuration)
                    {
                        outer.SetNextStateToMain();
                    }
                }               
            }
            // A throw that never hooks ends at 0.8 seconds; once hooked, only arrival or the 1.2
            // second limit ends the state.
            if (isAuthority && fixedAge >= this.duration && !hooked) this.outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (cameraTargetParams) request.Dispose();
            // The hook projectile object is destroyed here only when behaviour reports a hit.
            if (behaviour.hooked)
            {               
                if (behaviour.hookProjectile)
                {
                    Destroy(behaviour.hookProjectile);
                }
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }

    /// <summary>
    /// Spin attack chained on reaching a grounded enemy, dealing 2.4 times damage on the Spin
    /// hitbox with the secondary damage type.
    /// </summary>
    class UtilityAttack : MeleeSkillState
    {
        public override float baseAttackDuration { get => 0.7f; }
        public override string layerName { get => "Gesture, Override"; }
        public override string animationStateName { get => "SpinAttack"; }
        public override string animParameter { get => "M1"; }
        public override string hitBoxGroupName { get => "Spin"; }
        public override float forceMagnitude { get => 250f; }
        public override float damageCoefficient { get => 2.4f; }
        public override string swingSound { get => "Play_Sylas_Secondary_Cast"; }
        public override float baseHopVelocity { get => 6f; }
        public override GameObject hitEffectPrefab { get => Prefabs.secondaryHit; }
        public override string swingMuzzle { get => animationStateName + "Muzzle"; }
        public override bool crossfade { get => true; }
        public override GameObject swingEffectPrefab { get => null; }
        public override DamageTypeCombo damageType { get => DamageTypeCombo.GenericSecondary; }
        public override bool scaleSwingEffectSpeed { get => false; }
        public override void OnEnter()
        {
            // Clears the full-body override layer before base.OnEnter plays the spin on the
            // gesture layer.
            PlayAnimation("FullBody, Override", "BufferEmpty");
            base.OnEnter();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }

    /// <summary>
    /// Slam chained on reaching an airborne enemy. finisher is always true, so early exit is 1,
    /// damage is 2.4 and the second swing effect always spawns. bonusForce adds a large downward
    /// push to hits.
    /// </summary>
    class UtilitySlam : MeleeSkillState
    {
        public override float baseAttackDuration { get => 0.4f; }
        public override float earlyExitDurationPercentage { get => finisher ? 1f : 0.95f; }
        public override string layerName { get => "FullBody, Override"; }
        public override string animationStateName { get => "Attack3"; }
        public override string animParameter { get => "M1"; }
        public override string hitBoxGroupName { get => "BigSlash"; }
        public override float forceMagnitude { get => 1f; }
        public override Vector3 bonusForce { get => Vector3.down * 24000f; }
        public override float damageCoefficient { get => finisher ? 2.4f : 1.2f; }
        public override string swingSound { get => "Play_Sylas_Primary_Cast"; }
        public override float baseHopVelocity { get => 6f; }
        public override GameObject hitEffectPrefab { get => Prefabs.primaryHit; }
        public override string swingMuzzle { get => "swingMuzzle3R"; }
        public override bool crossfade { get => true; }
        public override bool finisher { get => true; }
        public override GameObject swingEffectPrefab { get => Prefabs.swingEffect; }
        public override DamageTypeCombo damageType { get => DamageTypeCombo.GenericPrimary; }
        public override bool scaleSwingEffectSpeed { get => true; }
        public override float additionalDuration { get => 0f; }

        public override void OnEnter()
        {
            base.OnEnter();
            // Aim mode is held for the attack's duration, starting after base.OnEnter.
            this.StartAimMode(this.attackDuration, false);
        }

        public override void OnSwing()
        {
            base.OnSwing();
            if (finisher) SpawnSwingEffect("swingMuzzle3L");
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
