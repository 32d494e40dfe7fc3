/*
 * A channel lasting about 8 seconds that reuses the ultimate channel sound and effects from the
 * BrotherMonster states. On the authority, FixedUpdate fires a wave each time the elapsed share of
 * the duration passes the next fifth. Each wave is a fan of wave projectiles set out around a
 * random horizontal heading, using the left or right prefab at random. OnExit plays the exit sound
 * and removes the channel effect.
 */
using EntityStates;
using EntityStates.BrotherMonster;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace Sylas
{
	internal class SpecialMithrix : BaseSkillState
	{
		private float damageCoefficient = 10f;

		private float maxDuration = 8f;

		private int wavesFired;

		private int totalWaves = 5;

		private GameObject channelEffectInstance;

		public override void OnEnter()
		{
			base.OnEnter();
			Util.PlaySound(EntityStates.BrotherMonster.UltChannelState.enterSoundString, base.gameObject);
			Transform muzzle = FindModelChild("MuzzleUlt");
			// The channel effect is parented to the muzzle so it follows it, and is created only
			// when both the muzzle and the prefab exist.
			if (muzzle && EntityStates.BrotherMonster.UltChannelState.channelEffectPrefab)
			{
				channelEffectInstance = Object.Instantiate<GameObject>(EntityStates.BrotherMonster.UltChannelState.channelEffectPrefab, muzzle.position, Quaternion.identity, muzzle);
			}
			if (EntityStates.BrotherMonster.UltChannelState.channelBeginMuzzleflashEffectPrefab)
			{
				EffectManager.SimpleMuzzleFlash(EntityStates.BrotherMonster.UltChannelState.channelBeginMuzzleflashEffectPrefab, base.gameObject, "center", false);
			}
		}

		private void FireWave()
		{
			wavesFired++;
			// The start heading is a random direction flattened onto the ground plane.
			Vector3 startDirection = Vector3.ProjectOnPlane(Random.onUnitSphere, Vector3.up).normalized;
			Vector3 footPosition = base.characterBody.footPosition;
			GameObject prefab = EntityStates.BrotherMonster.UltChannelState.waveProjectileLeftPrefab;
			// About half of the waves use the right-hand prefab instead of the left.
			if (Random.value <= 0.5f)
			{
				prefab = EntityStates.BrotherMonster.UltChannelState.waveProjectileRightPrefab;
			}
			for (int i = 0; i < EntityStates.BrotherMonster.UltChannelState.waveProjectileCount; i++)
			{
				// Projectiles are spaced 45 degrees apart starting from the random heading; their
				// number comes from UltChannelState.
				Vector3 direction = Quaternion.AngleAxis(45f * i, Vector3.up) * startDirection;
				// Each projectile deals 10 times body damage.
				ProjectileManager.instance.FireProjectile(prefab, footPosition, Util.QuaternionSafeLookRotation(direction), base.gameObject, base.characterBody.damage * damageCoefficient, EntityStates.BrotherMonster.UltChannelState.waveProjectileForce, RollCrit(), DamageColorIndex.Default, null, -1f, DamageTypeCombo.GenericSpecial);
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (base.isAuthority)
			{
				// The ceiling gives how many waves should exist by now; at fixedAge 0.02 it is
				// ceil(0.0125) = 1, so a wave fires at once, and the next ones follow as fixedAge
				// passes 1.6, 3.2, 4.8 and 6.4 s.
				if (Mathf.CeilToInt(base.fixedAge / maxDuration * totalWaves) > wavesFired)
				{
					FireWave();
				}
				if (base.fixedAge > maxDuration)
				{
					outer.SetNextStateToMain();
				}
			}
		}

		public override void OnExit()
		{
			Util.PlaySound(EntityStates.BrotherMonster.UltChannelState.exitSoundString, base.gameObject);
			if (channelEffectInstance)
			{
				EntityState.Destroy(channelEffectInstance);
			}
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
}
