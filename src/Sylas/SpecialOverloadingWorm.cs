/*
 * A ten-second channel that sends out a volley at a fixed interval, scaled by attack speed. Each
 * volley spawns an explosion effect on every peer. On the authority it also fires eight
 * overloading orb projectiles, each tilted 30 degrees off vertical toward the heading. The
 * stopwatch starts at the full interval, so the first volley comes on the first tick at attack
 * speed 1 or higher.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace Sylas
{
	internal class SpecialOverloadingWorm : BaseSkillState
	{
		private float duration = 10f;

		private float stopwatch = 2f;

		private float fireRate = 2f;

		public override void OnEnter()
		{
			base.OnEnter();
			PlayAnimation("Gesture, Override", "Warcry", "Special", duration);
		}

		private void FireMeatballs()
		{
			Vector3 spawnPosition = base.characterBody.corePosition + Vector3.up;
			EffectManager.SpawnEffect(Prefabs.overloadingExplosion, new EffectData
			{
				origin = spawnPosition,
				scale = 13f
			}, false);
			if (base.isAuthority)
			{
				// The facing is flattened onto the horizontal plane, so the tilt is measured
				// against a level heading.
				Vector3 forward = Vector3.ProjectOnPlane(base.characterDirection.forward, Vector3.up).normalized;
				// 0.5235988 radians is 30 degrees: each orb leaves 30 degrees off vertical.
				Vector3 tilted = Vector3.RotateTowards(Vector3.up, forward, 0.5235988f, float.PositiveInfinity);
				for (int i = 0; i < 8; i++)
				{
					// Eight shots 45 degrees apart cover the full circle around the character.
					Vector3 direction = Quaternion.AngleAxis(45f * i, Vector3.up) * tilted;
					// Each orb deals 3 times body damage with a force of 500.
					ProjectileManager.instance.FireProjectileWithoutDamageType(Prefabs.overloadingOrbProjectile, spawnPosition, Util.QuaternionSafeLookRotation(direction), base.gameObject, base.characterBody.damage * 3f, 500f, RollCrit(), DamageColorIndex.Default, null, -1f);
				}
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			stopwatch += Time.fixedDeltaTime;
			// At attack speed 2 a volley fires every second instead of every two.
			if (stopwatch >= fireRate / attackSpeedStat)
			{
				stopwatch = 0f;
				FireMeatballs();
			}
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
