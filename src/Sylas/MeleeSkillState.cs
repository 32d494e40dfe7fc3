/*
 * Drives a timed melee swing from fractions of one attack duration, which shrinks as attack speed
 * rises. OnEnter plays the animation and builds one OverlapAttack. FixedUpdate swings at 20% of
 * the duration, fires the hitbox each tick until 50%, and returns the machine to its main state at
 * 100%. Subclasses change the attack through the virtual properties, and MeleeSkillState adds an
 * early hand-off to the next combo state through SetState.
 */
using EntityStates;
using RoR2;
using System.Linq;
using UnityEngine;

namespace Sylas
{
	internal class BasicMeleeSkillState : BaseSkillState
	{
		public int attackIndex = 1;

		public virtual float baseAttackDuration { get => 0.5f; }
		//Percent of skill duration before it can be interrupted
		public virtual float earlyExitDurationPercentage { get => 0.6f; }
		public virtual string layerName { get => "Gesture, Override"; }
		public virtual string animationStateName { get => "Attack" + attackIndex; }
		public virtual string animParameter { get => "M1"; }
		public virtual string hitBoxGroupName { get => "Slash"; }
		public virtual float forceMagnitude { get => 0f; }
		public virtual Vector3 bonusForce { get => Vector3.zero; }
		public virtual float damageCoefficient { get => 1f; }
		public virtual string swingSound { get => ""; }
		public virtual float baseHopVelocity { get => 0f; }
		public virtual GameObject hitEffectPrefab { get => null; }
		public virtual string swingMuzzle { get => ""; }
		public virtual bool crossfade { get => false; }
		public virtual bool finisher { get => false; }
		public virtual GameObject swingEffectPrefab { get => null; }
		public virtual DamageTypeCombo damageType { get => DamageTypeCombo.Generic; }
		public virtual bool scaleSwingEffectSpeed { get => false; }
		public virtual float additionalDuration { get => 0f; }

		protected float attackDuration;
		protected bool hasHit;
		protected OverlapAttack overlapAttack;
		protected Animator animator;
		private bool hasSwung;
		//Percent of skill duration during which the hit box is active
		private float attackStartPercentage = 0.2f;
		private float attackEndPercentage = 0.5f;

		public override void OnEnter()
		{
			base.OnEnter();
			// With a base of 0.5 and attack speed 2 the attack lasts 0.25 s: the swing comes at
			// 0.05 s, the hitbox stays open until 0.125 s, and MeleeSkillState may chain from 0.15
			// s.
			this.attackDuration = this.baseAttackDuration / this.attackSpeedStat + this.additionalDuration;
			this.animator = base.GetModelAnimator();
			if (this.crossfade)
			{
				base.PlayCrossfade(this.layerName, this.animationStateName, this.animParameter, this.attackDuration, 0.05f);
			}
			else
			{
				base.PlayAnimation(this.layerName, this.animationStateName, this.animParameter, this.attackDuration);
			}
			// The hitbox group is looked up by name on the model and is null when none matches,
			// which keeps the attack from ever firing; crit is rolled once here for the whole
			// swing.
			this.overlapAttack = new OverlapAttack
			{
				attacker = base.gameObject,
				inflictor = base.gameObject,
				teamIndex = base.GetTeam(),
				damage = this.damageCoefficient * this.damageStat,
				procCoefficient = 1f,
				hitEffectPrefab = this.hitEffectPrefab,
				forceVector = this.bonusForce,
				pushAwayForce = this.forceMagnitude,
				hitBoxGroup = base.GetModelTransform().GetComponents<HitBoxGroup>().FirstOrDefault(x => x.groupName == this.hitBoxGroupName),
				isCrit = base.RollCrit(),
				damageType = this.damageType
			};
		}

		public virtual void OnSwing()
		{
			Util.PlaySound(this.swingSound, base.gameObject);
			this.SpawnSwingEffect(this.swingMuzzle);
		}

		public void SpawnSwingEffect(string muzzle)
		{
			if (this.swingEffectPrefab)
			{
				EffectManager.SimpleMuzzleFlash(this.swingEffectPrefab, base.gameObject, muzzle, true);
			}
		}

		/// <summary>
		/// Returning true means a new state was set, which makes MeleeSkillState skip the rest of
		/// that tick; this base version never chains.
		/// </summary>
		public virtual bool SetState()
		{
			return false;
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (!this.hasSwung && base.fixedAge >= this.attackDuration * this.attackStartPercentage)
			{
				this.hasSwung = true;
				this.OnSwing();
			}
			// Fire runs on every tick of the window because it comes before the hasHit test, and
			// OverlapAttack hits each target once per attack; the hop happens only on the first
			// tick that connects while airborne.
			if (base.isAuthority && this.hasSwung && base.fixedAge <= this.attackDuration * this.attackEndPercentage && this.overlapAttack.hitBoxGroup && this.overlapAttack.Fire() && !this.hasHit)
			{
				this.hasHit = true;
				if (!base.isGrounded)
				{
					base.SmallHop(base.characterMotor, this.baseHopVelocity);
				}
			}
			if (base.isAuthority && base.fixedAge >= this.attackDuration)
			{
				this.outer.SetNextStateToMain();
			}
		}
	}

	internal class MeleeSkillState : BasicMeleeSkillState
	{
		protected Behaviour behaviour;

		public override void OnEnter()
		{
			// Fetched before base.OnEnter, which reads the virtual properties, so overrides of
			// those properties can already use it.
			this.behaviour = base.GetComponent<Behaviour>();
			base.OnEnter();
		}

		public override void FixedUpdate()
		{
			//the next hit of the combo while the button is held
			if (base.isAuthority && base.fixedAge >= this.attackDuration * this.earlyExitDurationPercentage && base.inputBank.skill1.down && this.SetState())
			{
				return;
			}
			base.FixedUpdate();
		}
	}
}
