// Stand-in for Risk of Rain 2's entity states: the state base classes, the body's main state that turns skill buttons into
// skill states, and the game states whose settings the mod reads (their prefabs are placeholders, see GameAssets).
using System;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType;
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
        public SerializableEntityStateType(string typeName) { stateType = Type.GetType(typeName); }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public float age;
        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;
        protected CharacterBody characterBody => GetComponent<CharacterBody>();
        protected HealthComponent healthComponent => GetComponent<HealthComponent>();
        protected SkillLocator skillLocator => GetComponent<SkillLocator>();
        protected InputBankTest inputBank => GetComponent<InputBankTest>();
        protected CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        protected TeamComponent teamComponent => GetComponent<TeamComponent>();
        protected ModelLocator modelLocator => GetComponent<ModelLocator>();
        protected CameraTargetParams cameraTargetParams => GetComponent<CameraTargetParams>();
        protected SfxLocator sfxLocator => GetComponent<SfxLocator>();
        protected bool isAuthority => Util.HasEffectiveAuthority(gameObject);

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        /// <summary>
        /// Advances age here with the fixed step as well, where the game's EntityState advances age
        /// in Update by Time.deltaTime; Update in this stub does nothing.
        /// </summary>
        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
            age += Time.fixedDeltaTime;
        }
        public virtual void Update() { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        protected T GetComponent<T>() => outer.GetComponent<T>();
        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);

        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        protected Animator GetModelAnimator() => GetModelTransform()?.GetComponent<Animator>();
        protected ChildLocator GetModelChildLocator() => GetModelTransform()?.GetComponent<ChildLocator>();
        protected Transform FindModelChild(string childName) => GetModelChildLocator()?.FindChild(childName);

        protected void PlayAnimation(string layerName, string animationStateName) => PlayAnimation(layerName, animationStateName, null, 1f);
        /// <summary>
        /// Passes the hash's decimal text as a state name, where the game plays the animator state
        /// that has this hash.
        /// </summary>
        protected void PlayAnimation(string layerName, int animationStateHash) => PlayAnimation(layerName, animationStateHash.ToString(), null, 1f);
        /// <summary>
        /// playbackRateParam and transition are ignored in this stub, where the game sets the rate
        /// parameter so that the clip lasts for duration.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
        {
            Animator animator = GetModelAnimator();
            if (animator) animator.PlayFor(animationStateName, animator.GetLayerIndex(layerName), duration);
        }
        /// <summary>
        /// Both crossfade overloads play the state at once and ignore crossfadeDuration, where the
        /// game blends into the new state.
        /// </summary>
        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration) => PlayAnimation(layerName, animationStateName, playbackRateParam, duration);
        protected void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration) => PlayAnimation(layerName, animationStateName);
    }

    public class Uninitialized : EntityState { }
    public class Idle : EntityState { }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;
        protected bool isGrounded => characterMotor && characterMotor.isGrounded;

        public override void OnEnter()
        {
            if (!characterBody) return;
            attackSpeedStat = characterBody.attackSpeed;
            damageStat = characterBody.damage;
            critStat = characterBody.crit;
            moveSpeedStat = characterBody.moveSpeed;
        }

        public Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        public TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : TeamIndex.Neutral;
        protected bool RollCrit() => Util.CheckRoll(critStat);

        /// <summary>
        /// Only turns the character toward the flattened aim direction and ignores duration and
        /// snap, where the game also sets the body's aim timer for duration.
        /// </summary>
        protected void StartAimMode(float duration = 2f, bool snap = false)
        {
            if (characterDirection && inputBank) characterDirection.forward = new Vector3(inputBank.aimDirection.x, 0f, inputBank.aimDirection.z);
        }

        protected void SmallHop(CharacterMotor motor, float verticalVelocity)
        {
            if (!motor) return;
            motor.ForceUnground();
            motor.velocity = new Vector3(motor.velocity.x, Math.Max(motor.velocity.y, verticalVelocity), motor.velocity.z);
        }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;
    }

    public class GenericCharacterMain : BaseState
    {
        /// <summary>
        /// Only fires skills from the four skill buttons; unlike the game's main state, it does no
        /// moving, jumping or sprinting.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !inputBank || !skillLocator) return;
            HandleSkill(skillLocator.primary, inputBank.skill1);
            HandleSkill(skillLocator.secondary, inputBank.skill2);
            HandleSkill(skillLocator.utility, inputBank.skill3);
            HandleSkill(skillLocator.special, inputBank.skill4);
        }

        static void HandleSkill(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (skill && button.down && (!skill.skillDef.mustKeyPress || button.justPressed)) skill.ExecuteIfReady();
        }
    }

    public class GenericCharacterDeath : BaseState
    {
        /// <summary>
        /// Destroys the body as soon as it enters this state, where the game's death state plays
        /// out before the body is removed.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            Destroy(gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}

namespace EntityStates.FlyingVermin.Mode
{
    public class GrantFlight : BaseState { }
}

namespace EntityStates.Barrel
{
    public class Opened : EntityState { }
}

namespace EntityStates.ScavBackpack
{
    public class Opening : EntityState
    {
        public static float duration = 1f;
        public static int OpeningStateHash = 1;
    }
}

namespace EntityStates.BeetleQueenMonster
{
    public class SummonEggs : BaseState { public static string attackSoundString = "Play_beetle_queen_attack2_shoot"; }
    public class SpawnWards : BaseState { public static float orbTravelSpeed = 20f; }
}

namespace EntityStates.ClayBoss
{
    public class Recover : BaseState
    {
        public static string enterSoundString = "Play_clayboss_M1_explo", beginMulchSoundString = "Play_clayboss_R_mulch_loop", stopMulchSoundString = "Stop_clayboss_R_mulch_loop";
    }
}

namespace EntityStates.GravekeeperBoss
{
    public class FireHook : BaseState
    {
        public static string soundString = "Play_gravekeeper_attack2_shoot";
        public static float projectileForce = -3000f;
    }
}

namespace EntityStates.BrotherMonster
{
    public class UltChannelState : BaseState
    {
        public static string enterSoundString = "Play_moonBrother_phaseJump_land_preWhoosh", exitSoundString = "Play_moonBrother_phaseJump_land_impact";
        public static GameObject channelEffectPrefab = GameAssets.Load<GameObject>("RoR2/Base/Brother/BrotherUltChannelEffect.prefab");
        public static GameObject channelBeginMuzzleflashEffectPrefab = GameAssets.Load<GameObject>("RoR2/Base/Brother/BrotherUltMuzzleflash.prefab");
        public static GameObject waveProjectileLeftPrefab = GameAssets.Load<GameObject>("RoR2/Base/Brother/BrotherUltLineProjectileRotateLeft.prefab");
        public static GameObject waveProjectileRightPrefab = GameAssets.Load<GameObject>("RoR2/Base/Brother/BrotherUltLineProjectileRotateRight.prefab");
        public static int waveProjectileCount = 8;
        public static float waveProjectileForce = 4000f;
    }
}

namespace EntityStates.RoboBallBoss
{
    public class SpawnState : BaseState
    {
        public static float spawnEffectRadius = 5f;
        public static GameObject spawnEffectPrefab = GameAssets.Load<GameObject>("RoR2/Base/RoboBallBoss/RoboBallBossSpawnEffect.prefab");
    }
}

namespace EntityStates.VagrantMonster
{
    public class ChargeMegaNova : BaseState
    {
        public static string chargingSoundString = "Play_vagrant_R_charge";
        public static GameObject chargingEffectPrefab = GameAssets.Load<GameObject>("RoR2/Base/Vagrant/VagrantNovaChargeAreaIndicator.prefab");
        public static float novaRadius = 25f;
    }

    public class FireMegaNova : BaseState
    {
        public static string novaSoundString = "Play_vagrant_R_explode";
        public static GameObject novaEffectPrefab = GameAssets.Load<GameObject>("RoR2/Base/Vagrant/VagrantNovaExplosion.prefab");
        public static GameObject novaImpactEffectPrefab = GameAssets.Load<GameObject>("RoR2/Base/Vagrant/VagrantNovaImpact.prefab");
        public static float novaForce = 5000f;
    }
}

namespace EntityStates.VoidMegaCrab
{
    public class SpawnState : BaseState { }
}

namespace EntityStates.VoidMegaCrab.BackWeapon
{
    public class FireVoidMissiles : BaseState
    {
        public static float baseDurationBetweenMissiles = 0.2f, force = 100f;
        public static string enterSoundString = "Play_voidDevastator_m2_chargeUp", leftMuzzleString = "MuzzleLeft", rightMuzzleString = "MuzzleRight";
        public static GameObject muzzleEffectPrefab = GameAssets.Load<GameObject>("RoR2/DLC1/VoidMegaCrab/VoidMegaCrabMissileMuzzleflash.prefab");
        public static GameObject projectilePrefab = GameAssets.Load<GameObject>("RoR2/DLC1/VoidMegaCrab/MissileVoidBigProjectile.prefab");
    }
}

namespace EntityStates.VoidRaidCrab
{
    public class SpinBeamAttack : BaseState
    {
        public static GameObject beamVfxPrefab = GameAssets.Load<GameObject>("RoR2/DLC1/VoidRaidCrab/VoidRaidCrabSpinBeamVFX.prefab");
        public static LoopSoundDef loopSound = GameAssets.Load<LoopSoundDef>("RoR2/DLC1/VoidRaidCrab/lsdVoidRaidCrabSpinBeam.asset");
    }
}
