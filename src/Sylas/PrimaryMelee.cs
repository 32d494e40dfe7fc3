/*
 * Plays a single punch as a melee skill state, with a fixed 0.9 s duration, 2.5x damage, the
 * "Punch" hitbox and no sound, hit effect or swing effect. attackIndex is written into and read
 * from the network stream, so remote copies use the same "Attack{n}" animation and muzzle. Like
 * Primary, SetState chains into a new PrimaryMelee with the next index unless this step is a
 * finisher.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Sylas
{
	internal class PrimaryMelee : MeleeSkillState
	{
		public override float baseAttackDuration
		{
			get
			{
				return 0.9f;
			}
		}

		public override float earlyExitDurationPercentage
		{
			get
			{
				return 0.95f;
			}
		}

		public override string layerName
		{
			get
			{
				return "Gesture, Override";
			}
		}

		public override string animationStateName
		{
			get
			{
				return "Attack" + this.attackIndex;
			}
		}

		public override string animParameter
		{
			get
			{
				return "M1";
			}
		}

		public override string hitBoxGroupName
		{
			get
			{
				return "Punch";
			}
		}

		public override float forceMagnitude
		{
			get
			{
				return 250f;
			}
		}

		public override float damageCoefficient
		{
			get
			{
				return 2.5f;
			}
		}

		public override string swingSound
		{
			get
			{
				return "";
			}
		}

		public override float baseHopVelocity
		{
			get
			{
				return 6f;
			}
		}

		public override GameObject hitEffectPrefab
		{
			get
			{
				return null;
			}
		}

		public override string swingMuzzle
		{
			get
			{
				// Step 1, for example, uses the muzzle "Attack1Muzzle".
				return this.animationStateName + "Muzzle";
			}
		}

		public override bool crossfade
		{
			get
			{
				return true;
			}
		}

		public override GameObject swingEffectPrefab
		{
			get
			{
				return null;
			}
		}

		public override DamageTypeCombo damageType
		{
			get
			{
				return DamageTypeCombo.GenericPrimary;
			}
		}
		public override bool scaleSwingEffectSpeed
		{
			get
			{
				return false;
			}
		}
		public override void OnSerialize(NetworkWriter writer)
		{
			base.OnSerialize(writer);
			// This write must stay in step with the ReadInt32 in OnDeserialize, which reads in the
			// same order after the base data.
			writer.Write(this.attackIndex);
		}

		public override void OnDeserialize(NetworkReader reader)
		{
			base.OnDeserialize(reader);
			this.attackIndex = reader.ReadInt32();
		}
		public override void OnEnter()
		{
			base.OnEnter();
			// Keeps the body facing the aim for 2 s, which can be longer than the 0.9 s attack.
			base.StartAimMode(2f, false);
		}
		public override bool SetState()
		{
			if (this.finisher)
			{
				return false;
			}
			PrimaryMelee primary = new PrimaryMelee();
			primary.attackIndex = this.attackIndex + 1;
			this.outer.SetNextState(primary);
			return true;
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Skill;
		}
	}
}
