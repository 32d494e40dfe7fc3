/*
 * Runs the three-step sword combo: each step is one Primary state whose attackIndex picks its
 * timing, animation, hitbox and muzzle, and the third step is the finisher. SetState chains each
 * non-finisher step into a new Primary with the next index. During FixedUpdate, the first
 * confirmed hit recharges the secondary skill once per state. Once the animator curve "Curve2"
 * crosses a threshold, the finisher also fires a ground blast whose damage type, damage and side
 * effects depend on the current elite form in behaviour. The bead form also redirects nearby enemy
 * projectiles through Reflect.
 */
using EntityStates;
using RoR2;
using System.Collections.Generic;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Projectile;

namespace Sylas
{
	internal class Primary : MeleeSkillState
	{
		/// <summary>
		/// Seconds per step: 0.65 for the finisher, 0.6 for step 2 and 0.5 for any other index.
		/// </summary>
		public override float baseAttackDuration
		{
			get
			{
				return this.finisher ? 0.65f : ((this.attackIndex == 2) ? 0.6f : 0.5f);
			}
		}

		//Percent of skill duration before it can be interrupted
		public override float earlyExitDurationPercentage
		{
			get
			{
				// The finisher returns 1, so it has no early-exit window, while the other steps
				// give up the last 5%.
				return this.finisher ? 1f : 0.95f;
			}
		}

		public override string layerName
		{
			get
			{
				// The finisher plays on the full-body layer, so it takes over the whole model; the
				// lighter steps only play as a gesture.
				return this.finisher ? "FullBody, Override" : "Gesture, Override";
			}
		}

		//Animation state name
		public override string animationStateName
		{
			get
			{
				// Step 2, for example, plays the state "Attack2".
				return "Attack" + this.attackIndex;
			}
		}

		//Animation layer parameter
		public override string animParameter
		{
			get
			{
				return "M1";
			}
		}

		//Hitbox group name on the model
		public override string hitBoxGroupName
		{
			get
			{
				// The finisher hits through the larger "BigSlash" hitbox group.
				return this.finisher ? "BigSlash" : "Slash";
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
				// The finisher deals 3.4x and the lighter steps 2.2x; the finisher's ground blast
				// reuses this value as its default multiplier.
				return this.finisher ? 3.4f : 2.2f;
			}
		}

		public override string swingSound
		{
			get
			{
				return "Play_Sylas_Primary_Cast";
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
				return Prefabs.primaryHit;
			}
		}

		public override string swingMuzzle
		{
			get
			{
				// The finisher's main swing effect comes from the right-hand muzzle, and OnSwing
				// adds a second one on the left.
				return this.finisher ? "swingMuzzle3R" : ("swingMuzzle" + this.attackIndex);
			}
		}

		public override bool crossfade
		{
			get
			{
				return true;
			}
		}

		public override bool finisher
		{
			get
			{
				// Only attackIndex 3 is the finisher, and every finisher branch in this class keys
				// off this check.
				return this.attackIndex == 3;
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
				return DamageTypeCombo.GenericPrimary;
			}
		}
		public override bool scaleSwingEffectSpeed
		{
			get
			{
				return true;
			}
		}
		public override float additionalDuration
		{
			get
			{
				// Extra time is added only to the finisher and shrinks with attack speed: at
				// attack speed 2, 0.25 / 2 = 0.125 s.
				return finisher ? 0.25f / attackSpeedStat : 0f;
			}
		}
		/// <summary>
		/// Latches when the slam-timing check first passes, so that check runs once per state
		/// whatever the step.
		/// </summary>
		private bool thirdHit;
		/// <summary>
		/// Latches after the first hit so the secondary refund is paid at most once per state.
		/// </summary>
		private bool refunded;
		public override void OnEnter()
		{
			base.OnEnter();
			if (this.finisher)
			{
				// The finisher only turns the body toward the aim for the attack duration, since
				// its animation is played on the full-body layer.
				base.StartAimMode(this.attackDuration, false);
			}
			else
			{
				// Lighter steps also play on the additive layer and reset the full-body layer to
				// "BufferEmpty", so a previous finisher's pose does not linger.
				base.PlayAnimation("Additive, Override", this.animationStateName, this.animParameter, this.attackDuration, 0f);
				base.PlayAnimation("FullBody, Override", "BufferEmpty");
			}
		}

		public override void OnSwing()
		{
			base.OnSwing();
			if (this.finisher)
			{
				SpawnSwingEffect("swingMuzzle3L");
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (!refunded && this.hasHit)
            {
				refunded = true;
				// Each state that lands a hit takes 0.5 s off the secondary skill's cooldown.
				this.skillLocator.secondary.RunRecharge(0.5f);
            }
			// The animator curve is the timing cue for the slam; the flag is set even on steps 1
			// and 2, which never fire the slam.
			if (!thirdHit && this.animator.GetFloat("Curve2") >= 0.11f)
            {
				thirdHit = true;
				if (attackIndex == 3)
                {
					// The slam starts at the model's "centerHitMuzzle" and moves to the first
					// surface or body the aim ray hits, as long as that hit is within the muzzle's
					// distance plus 2 units.
					Vector3 impactPosition = this.FindModelChild("centerHitMuzzle").position;
					RaycastHit raycastHit;
					bool raycast = Util.CharacterRaycast(gameObject, GetAimRay(), out raycastHit, Vector3.Distance(transform.position, impactPosition) + 2f, LayerIndex.entityPrecise.mask | LayerIndex.world.mask, QueryTriggerInteraction.UseGlobal);
					if (raycast) impactPosition = raycastHit.point;

					float bombRadius = 6f;
					// Skin 0 gets one slam visual and every other skin gets the alternate one;
					// transmit is false, so the effect is not sent over the network.
					EffectManager.SimpleEffect((characterBody.skinIndex == 0) ? Prefabs.slamEffect : Prefabs.slamEffectSkin, impactPosition, Quaternion.identity, transmit: false);
					// The blast has no falloff, so every target within the 6-unit radius takes
					// full damage; by default that is damageStat × 3.4.
					BlastAttack bomb = new BlastAttack
					{
						position = impactPosition,
						attacker = base.gameObject,
						inflictor = base.gameObject,
						baseDamage = damageStat * damageCoefficient,
						crit = RollCrit(),
						attackerFiltering = AttackerFiltering.NeverHitSelf,
						falloffModel = BlastAttack.FalloffModel.None,
						radius = bombRadius,
						baseForce = 500f,
						damageType = DamageTypeCombo.GenericPrimary,
						procCoefficient = 1f,
						teamIndex = GetTeam(),
					};
					// Each elite form changes the blast before it fires. Red sets damage to 4x and
					// White to 3.5x. Forms without a case here keep the default blast.
					switch (behaviour.currentElite)
					{
						case Behaviour.Elite.Red:
							bomb.damageType |= DamageType.IgniteOnHit;
							bomb.baseDamage = damageStat * 4f;
							SpawnExplosion(impactPosition, Prefabs.healExplosion, bombRadius);
							break;
						case Behaviour.Elite.Blue:
							DamageAPI.AddModdedDamageType(bomb, Prefabs.overloadingDMG);
							bomb.damageType |= DamageType.Shock5s;
							SpawnExplosion(impactPosition, "RoR2/Base/EliteLightning/LightningStakeNova.prefab", bombRadius);
							break;
						case Behaviour.Elite.White:
							bomb.damageType |= DamageType.Freeze2s;
							bomb.baseDamage = damageStat * 3.5f;
							// The frozen visual uses scale 3, not the 6-unit blast radius.
							SpawnExplosion(impactPosition, Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/OmniImpactVFXFrozen.prefab"), 3f);
							break;
						case Behaviour.Elite.Earth:
							DamageAPI.AddModdedDamageType(bomb, Prefabs.mendingDMG);
							SpawnExplosion(impactPosition, Prefabs.healExplosion, bombRadius);
							break;
						case Behaviour.Elite.Poison:
							if (base.isAuthority)
							{
								Vector3 axis = Vector3.up;
								float angle = 90f;
								Vector3 forward = Vector3.ProjectOnPlane(base.transform.forward, axis).normalized;
								// Each orb aims 25 degrees down from straight up, leaning toward
								// the character's facing, and the loop turns that vector 90
								// degrees around the vertical four times to give four evenly
								// spaced directions.
								Vector3 aimVector = Vector3.RotateTowards(axis, forward, 25 * Mathf.Deg2Rad, float.PositiveInfinity);
								for (int i = 0; i < 4; i++)
								{
									Vector3 fireVector = Quaternion.AngleAxis(angle * i, axis) * aimVector;
									ProjectileManager.instance.FireProjectileWithoutDamageType(Prefabs.Load<GameObject>("RoR2/Base/ElitePoison/PoisonOrbProjectile.prefab"), impactPosition, Util.QuaternionSafeLookRotation(fireVector), base.gameObject, damageStat * 2f, 0f, RollCrit());
								}
							}
							SpawnExplosion(impactPosition, "RoR2/Base/ElitePoison/OmniExplosionVFXUrchin.prefab", bombRadius);
							break;
						case Behaviour.Elite.Haunted:
							// The ward is created and spawned only on the server, with its team
							// set first so it belongs to the caster's team.
							if (NetworkServer.active)
							{
								GameObject ward = UnityEngine.Object.Instantiate(Prefabs.hauntWard, impactPosition, Quaternion.identity);
								ward.GetComponent<TeamFilter>().teamIndex = GetTeam();
								NetworkServer.Spawn(ward);
							}
							break;
						case Behaviour.Elite.Lunar:
							SpawnExplosion(impactPosition, "RoR2/Base/LunarGolem/LunarGolemTwinShotExplosion.prefab", bombRadius);
							if (base.isAuthority)
							{
								// The lunar zone is fired with zero damage and only by the
								// authority.
								ProjectileManager.instance.FireProjectile(Prefabs.lunarProjectileDotZone, impactPosition, Quaternion.identity, gameObject, 0f, 0f, false);
							}
							break;
						case Behaviour.Elite.Void:
							DamageAPI.AddModdedDamageType(bomb, Prefabs.voidDMG);
							SpawnExplosion(impactPosition, "RoR2/Base/Nullifier/NullifierExplosion.prefab", bombRadius);
							break;
						case Behaviour.Elite.Gilded:
							SpawnExplosion(impactPosition, "RoR2/DLC2/Elites/EliteAurelionite/AffixAurelioniteStrikeEffectCenter.prefab", bombRadius);
							if (NetworkServer.active)
							{
								// Both the gilded armor buff and the bead reflect buff are added
								// on the server only and last 5 s.
								base.characterBody.AddTimedBuff(Prefabs.armorBuff30, 5f);
							}
							break;
						case Behaviour.Elite.Bead:
							SpawnExplosion(impactPosition, "RoR2/DLC2/Elites/EliteBead/EliteBeadCrystalExplosionVFX.prefab", bombRadius);
							Reflect(impactPosition);
							if (NetworkServer.active)
							{
								base.characterBody.AddTimedBuff(Prefabs.reflectBuff, 5f);
							}
							break;
					}
					if (base.isAuthority)
					{
						// The blast fires after the switch so that elite changes apply, and only
						// on the authority.
						bomb.Fire();
					}
				}
			}
		}

		/// <summary>
		/// Plays a local, untransmitted effect at pos, scaled by scale; the string overload first
		/// loads the prefab from the given path.
		/// </summary>
		private void SpawnExplosion(Vector3 pos, GameObject prefab, float scale)
        {
			EffectManager.SpawnEffect(prefab, new EffectData
			{
				origin = pos,
				scale = scale
			}, false);
		}
		private void SpawnExplosion(Vector3 pos, string path, float scale)
		{
			EffectManager.SpawnEffect(Prefabs.Load<GameObject>(path), new EffectData
			{
				origin = pos,
				scale = scale
			}, false);
		}
		/// <summary>
		/// Works in two passes. The first collects every projectile that can be deleted, belongs to
		/// another team and is within 15 units of pos. The second takes over each one: projectiles
		/// with no owner are destroyed; the rest are aimed back at their old owner, switched to
		/// this character's ownership and team, and sped up.
		/// </summary>
		private void Reflect(Vector3 pos)
        {
			TeamIndex teamNumber = teamComponent.teamIndex;
			List<ProjectileController> instancesList = InstanceTracker.GetInstancesList<ProjectileController>();
			List<ProjectileController> projectilesInRange = new List<ProjectileController>();
			int j = 0;
			int count = instancesList.Count;
			while (j < count)
			{
				ProjectileController projectileController = instancesList[j];
				if (!projectileController.cannotBeDeleted && projectileController.teamFilter.teamIndex != teamNumber && (Vector3.Distance(projectileController.transform.position, pos) <= 15f))
				{
					projectilesInRange.Add(projectileController);
				}
				j++;
			}
			int l = 0;
			int countInRange = projectilesInRange.Count;
			while (l < countInRange)
			{
				ProjectileController projectile = projectilesInRange[l];
				if (projectile)
				{
					if (!projectile.owner)
					{
						UnityEngine.Object.Destroy(projectile.gameObject);
						l++;
						continue;
					}
					CharacterBody ownerBody = projectile.owner.GetComponent<CharacterBody>();
					ProjectileTargetComponent targetComponent = projectile.GetComponent<ProjectileTargetComponent>();
					if (targetComponent)
						targetComponent.target = (ownerBody ? ownerBody.coreTransform : projectile.owner.transform);
					// The heading has to be read before the owner is swapped, since afterwards
					// projectile.owner points at this character.
					projectile.transform.forward = (projectile.owner.transform.position - projectile.transform.position).normalized;
					// Collisions with the old owner are re-enabled before the owner is replaced,
					// so the redirected projectile can hit its former owner.
					projectile.IgnoreCollisionsWithOwner(false);
					projectile.owner = base.gameObject;
					projectile.IgnoreCollisionsWithOwner(true);
					TeamFilter teamFilter = projectile.GetComponent<TeamFilter>();
					if (teamFilter)
						teamFilter.teamIndex = teamNumber;
					ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
					if (projectileDamage)
						projectileDamage.damage = (ownerBody ? ownerBody.healthComponent.fullCombinedHealth : healthComponent.fullCombinedHealth) * 0.025f;
					Rigidbody projectileRigidbody = projectile.GetComponent<Rigidbody>();
					if (projectileRigidbody)
						projectileRigidbody.velocity = Vector3.zero;
					// Velocity is zeroed first. Plain projectiles then get 1.5x their forward
					// speed unless they steer toward a target, and missiles get a 1.5x top speed.
					if (projectile.TryGetComponent<ProjectileSimple>(out var projectileSimple) && !projectile.TryGetComponent<ProjectileSteerTowardTarget>(out _))
						projectileSimple.SetForwardSpeed(projectileSimple.desiredForwardSpeed * 1.5f);
					if (projectile.TryGetComponent<MissileController>(out var missileController))
						missileController.maxVelocity *= 1.5f;
				}
				l++;
			}
		}
		public override bool SetState()
		{
			if (this.finisher)
			{
				// Returning false on the finisher ends the chain; any other step queues the next
				// index and returns true.
				return false;
			}
			Primary primary = new Primary();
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
