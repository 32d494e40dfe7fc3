/*
 * A ten-second laser that locks onto the nearest enemy. On entry it creates the laser effect at
 * the head muzzle, starts the loop sound and sets up a 100-unit enemy search. Every fireFrequency
 * seconds, Search picks the nearest enemy hurtbox and Fire, on the authority, shoots one
 * zero-spread bullet at it. Every tick the laser visual is moved to the muzzle, with its end on
 * the target or on world geometry along the aim. OnExit stops the sound and destroys the effect.
 */
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;

namespace Sylas
{
	internal class SpecialTitan : BaseSkillState
	{
		private float duration = 10f;

		private float baseFireFrequency = 0.2f;

		private float damageCoefficient = 2f;

		private float fireFrequency;

		/// <summary>
		/// Starting at 1 makes the first search and shot happen on the first tick at attack speed
		/// 0.2 or higher.
		/// </summary>
		private float stopwatch = 1f;

		private GameObject laserEffect;

		private Transform laserEffectEnd;

		private uint ID;

		private SphereSearch search = new SphereSearch();

		private Transform target;

		private Transform center;

		private GameObject hitEffectPrefab = Prefabs.Load<GameObject>("RoR2/Base/Golem/MuzzleflashGolem.prefab");

		private TeamMask mask;

		private bool playingLoop;

		public override void OnEnter()
		{
			base.OnEnter();
			// At attack speed 2 the laser fires every 0.1 s.
			fireFrequency = baseFireFrequency / attackSpeedStat;
			PlayAnimation("Gesture, Override", "Warcry", "Special", 0.6f);
			center = FindModelChild("headMuzzle");
			laserEffect = Object.Instantiate<GameObject>(Prefabs.titanLaser, center.position, center.rotation);
			laserEffectEnd = laserEffect.GetComponent<ChildLocator>().FindChild("LaserEnd");
			// The laser end starts on its origin, so the beam is collapsed until a target or wall
			// is found.
			laserEffectEnd.localPosition = Vector3.zero;
			AkSoundEngine.PostEvent("Play_titanboss_R_laser_loop", base.gameObject);
			playingLoop = true;
			search.radius = 100f;
			search.mask = LayerIndex.entityPrecise.mask;
			mask = TeamMask.GetEnemyTeams(GetTeam());
		}

		private void Search()
		{
			search.origin = center.position;
			search.RefreshCandidates();
			search.FilterCandidatesByHurtBoxTeam(mask);
			search.FilterCandidatesByDistinctHurtBoxEntities();
			// After sorting by distance, FirstOrDefault gives the nearest hurtbox, or null when
			// the search finds none.
			Extensions.OrderByDistance(search);
			HurtBox nearest = search.GetHurtBoxes().FirstOrDefault();
			target = (nearest ? nearest.transform : null);
		}

		private void Fire()
		{
			// With no target, Fire returns without attacking; playingLoop only records whether the
			// last shot had a target.
			if (!target)
			{
				if (playingLoop)
				{
					playingLoop = false;
				}
				return;
			}
			if (!playingLoop)
			{
				playingLoop = true;
			}
			Ray aimRay = GetAimRay();
			if (base.isAuthority)
			{
				new BulletAttack
				{
					// The range reaches the target plus 2 units, and world geometry stops the
					// bullet, so walls block the laser.
					maxDistance = Vector3.Distance(base.transform.position, target.position) + 2f,
					stopperMask = LayerIndex.world.mask,
					owner = base.gameObject,
					weapon = base.gameObject,
					origin = aimRay.origin,
					aimVector = (target.position - aimRay.origin).normalized,
					minSpread = 0f,
					maxSpread = 0f,
					bulletCount = 1u,
					damage = damageStat * damageCoefficient,
					force = 155f,
					tracerEffectPrefab = null,
					muzzleName = "center",
					hitEffectPrefab = hitEffectPrefab,
					isCrit = RollCrit(),
					radius = 0.4f,
					procCoefficient = 0.5f,
					smartCollision = true,
					damageType = DamageTypeCombo.GenericSpecial
				}.Fire();
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			stopwatch += Time.fixedDeltaTime;
			if (stopwatch >= fireFrequency)
			{
				stopwatch = 0f;
				Search();
				Fire();
			}
			if (laserEffectEnd)
			{
				Ray aimRay = GetAimRay();
				// The beam points along the aim, but its end is pinned to the target when there is
				// one.
				laserEffect.transform.forward = aimRay.direction;
				laserEffect.transform.position = center.position;
				if (target)
				{
					laserEffectEnd.position = target.position;
				}
				else
				{
					// With no target, the end is placed where a 500-unit ray, extended for the
					// camera offset, meets world geometry.
					if (Physics.Raycast(CameraRigController.ModifyAimRayIfApplicable(aimRay, base.gameObject, out float extraRaycastDistance), out var hitInfo, 500f + extraRaycastDistance, LayerIndex.world.mask))
					{
						laserEffectEnd.position = hitInfo.point;
					}
					else
					{
						// If nothing is hit, the end collapses back onto the origin.
						laserEffectEnd.localPosition = Vector3.zero;
					}
				}
			}
			if (base.fixedAge >= duration && base.isAuthority)
			{
				outer.SetNextStateToMain();
			}
		}

		public override void OnExit()
		{
			AkSoundEngine.PostEvent("Stop_titanboss_R_laser_loop", base.gameObject);
			if (laserEffect)
			{
				EntityState.Destroy(laserEffect);
			}
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Skill;
		}
	}
}
