/*
 * Runs a spin attack with the "Spin" hitbox and 2.4x damage, then adds extras based on the elite
 * form in behaviour. OnEnter changes the overlap attack or adds buffs, and OnSwing adds an extra
 * effect or attack when the swing happens. With no elite form active, the swing only grants a
 * short armor buff.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using R2API;
using System.Linq;
using RoR2.Projectile;
using RoR2.CharacterAI;
using UnityEngine.Networking;

namespace Sylas
{
	internal class Secondary : MeleeSkillState
	{
		public override float baseAttackDuration
		{
			get
			{
				return 0.7f;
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
				return "SpinAttack";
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
				return "Spin";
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
				return 2.4f;
			}
		}

		public override string swingSound
		{
			get
			{
				return "Play_Sylas_Secondary_Cast";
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
				return Prefabs.secondaryHit;
			}
		}

		public override string swingMuzzle
		{
			get
			{
				return "spinMuzzle";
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
				return Prefabs.swingEffect;
			}
		}

		public override DamageTypeCombo damageType
		{
			get
			{
				return DamageTypeCombo.GenericSecondary;
			}
		}
		public override bool scaleSwingEffectSpeed
		{
			get
			{
				return true;
			}
		}

		public override void OnEnter()
		{
			// The full-body layer is cleared before base.OnEnter, so a finisher pose from Primary
			// does not play over the spin.
			base.PlayAnimation("FullBody, Override", "BufferEmpty");
			base.OnEnter();
			switch (behaviour.currentElite)
			{
				case Behaviour.Elite.White:
					// The elite changes to overlapAttack come after base.OnEnter, since that is
					// where the attack is expected to be set up.
					this.overlapAttack.damageType |= DamageType.Freeze2s;
					break;
				case Behaviour.Elite.Lunar:
					behaviour.OrbsSetActive(true);
					while (NetworkServer.active && base.characterBody.GetBuffCount(Prefabs.fireballCount) < 3) base.characterBody.AddBuff(Prefabs.fireballCount);
					break;
				case Behaviour.Elite.Void:
					if (NetworkServer.active)
					{
						base.characterBody.AddTimedBuff(DLC1Content.Buffs.BearVoidReady, 4f);
					}
					break;
				case Behaviour.Elite.Gilded:
					// Gilded adds 15% of the master's money as flat damage: 200 money gives +30.
					this.overlapAttack.damage += base.characterBody.master.money * 0.15f;
					break;
			}
		}

		public override void OnSwing()
		{
			base.OnSwing();
			if (NetworkServer.active && behaviour.currentElite == Behaviour.Elite.None)
			{
				// Armor is given only in the plain form, only on the server, and for 2 s.
				base.characterBody.AddTimedBuff(Prefabs.armorBuff40, 2f);
			}
			switch (behaviour.currentElite)
			{
				case Behaviour.Elite.Red:
					if (base.isAuthority)
					{
						GameObject prefab = Prefabs.Load<GameObject>("RoR2/Base/ElementalRings/FireTornado.prefab");
						// A speedOverride of -1 keeps the tornado prefab's own speed; its damage
						// is damageStat × 0.3636.
						ProjectileManager.instance.FireProjectile(new FireProjectileInfo
						{
							damage = damageStat * 0.3636f,
							crit = RollCrit(),
							damageTypeOverride = DamageTypeCombo.GenericSecondary,
							position = characterBody.corePosition,
							procChainMask = default(ProcChainMask),
							force = 0f,
							owner = gameObject,
							projectilePrefab = prefab,
							rotation = Util.QuaternionSafeLookRotation(characterDirection.forward, Vector3.up),
							speedOverride = -1f,
							target = null
						});
					}
					break;
				case Behaviour.Elite.Blue:
					if (NetworkServer.active)
					{
						// On the server, searches for enemy hurtboxes within 25 units, keeps one
						// per entity and orders them by health. The first one is struck directly
						// for 6x damage with no proc, using the spin's crit roll, and the impact
						// effect is transmitted.
						SphereSearch sphereSearch = new SphereSearch();
						sphereSearch.origin = characterBody.corePosition;
						sphereSearch.mask = LayerIndex.entityPrecise.mask;
						sphereSearch.radius = 25f;
						sphereSearch.RefreshCandidates();
						sphereSearch.FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(GetTeam()));
						sphereSearch.FilterCandidatesByDistinctHurtBoxEntities();
						sphereSearch.OrderByHealth(false);
						HurtBox target = sphereSearch.GetHurtBoxes().FirstOrDefault();
						if (target)
						{
							EffectManager.SimpleEffect(Prefabs.Load<GameObject>("RoR2/Base/Lightning/LightningStrikeImpact.prefab"), target.transform.position, Quaternion.identity, true);
							target.healthComponent.TakeDamage(new DamageInfo
							{
								attacker = gameObject,
								inflictor = gameObject,
								damage = damageStat * 6,
								crit = overlapAttack.isCrit,
								procCoefficient = 0f,
								position = target.transform.position,
								inflictedHurtbox = target,
								damageColorIndex = DamageColorIndex.Magma
							});
						}
					}
					break;
				case Behaviour.Elite.White:
					// The ice burst and the poison burst are local visuals at scale 8. Only the
					// poison case also fires a damage zone at the feet, from the authority, for
					// damageStat × 1.5.
					EffectManager.SpawnEffect(Prefabs.Load<GameObject>("RoR2/Base/EliteIce/AffixWhiteExplosion.prefab"), new EffectData
					{
						origin = characterBody.corePosition,
						scale = 8f
					}, false);
					break;
				case Behaviour.Elite.Poison:
					EffectManager.SpawnEffect(Prefabs.Load<GameObject>("RoR2/Base/ElitePoison/OmniExplosionVFXUrchin.prefab"), new EffectData
					{
						origin = transform.position,
						scale = 8f
					}, false);
					if (base.isAuthority)
					{
						ProjectileManager.instance.FireProjectile(Prefabs.malachiteProjectileDotZone, characterBody.footPosition, Quaternion.identity, gameObject, damageStat * 1.5f, 0f, overlapAttack.isCrit);
					}
					break;
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Skill;
		}
	}
}
