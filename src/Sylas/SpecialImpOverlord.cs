/*
 * A blink skill that hides the body for a short time, teleports it to the aimed point, then
 * strikes enemies where it reappears. OnEnter hides the model, disables hurtboxes, moves the body
 * onto a fake team layer, chooses the destination and parks the "Body" state machine in Idle.
 * Halfway through, FixedUpdate teleports the body and shows the destination effect. OnExit undoes
 * each of those changes, then on the server damages and bleeds nearby enemies and fades the model
 * back in with a dissolve overlay.
 */
using EntityStates;
using RoR2;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;

namespace Sylas
{
	internal class SpecialImpOverlord : BaseState
	{
		public GameObject blinkPrefab = Prefabs.Load<GameObject>("RoR2/Base/ImpBoss/ImpBossBlink.prefab");

		public GameObject blinkDestinationPrefab = Prefabs.Load<GameObject>("RoR2/Base/Imp/ImpBossBlinkDestination.prefab");

		public Material destealthMaterial = Prefabs.Load<Material>("RoR2/Base/Imp/matImpBossDissolve.mat");

		public float duration = 1.5f;

		public float destinationAlertDuration = 1f;

		public string beginSoundString = "Play_imp_overlord_teleport_start";

		public string endSoundString = "Play_imp_overlord_teleport_end";

		private Vector3 blinkDestination = Vector3.zero;

		private Vector3 blinkStart = Vector3.zero;

		private Transform modelTransform;

		private CharacterModel characterModel;

		private HurtBoxGroup hurtboxGroup;

		private ChildLocator childLocator;

		private bool hasBlinked;

		private int originalLayer;

		private EntityStateMachine bodyMachine;

		private GameObject effectInstance;

		public override void OnEnter()
		{
			base.OnEnter();
			// Both timings shrink with attack speed; at attack speed 2 the blink takes 0.75 s.
			duration /= attackSpeedStat;
			destinationAlertDuration /= attackSpeedStat;
			Util.PlaySound(beginSoundString, base.gameObject);
			modelTransform = GetModelTransform();
			characterModel = modelTransform.GetComponent<CharacterModel>();
			hurtboxGroup = modelTransform.GetComponent<HurtBoxGroup>();
			childLocator = modelTransform.GetComponent<ChildLocator>();
			// These counters are incremented here and decremented in OnExit, so every entry has a
			// matching exit.
			characterModel.invisibilityCount++;
			hurtboxGroup.hurtBoxesDeactivatorCounter++;
			modelTransform.gameObject.SetActive(false);
			originalLayer = base.gameObject.layer;
			base.gameObject.layer = LayerIndex.GetAppropriateFakeLayerForTeam(base.teamComponent.teamIndex).intVal;
			// The motor has to rebuild its collidable layers, or it keeps colliding as it did on
			// the old layer.
			base.characterMotor.Motor.RebuildCollidableLayers();
			blinkStart = base.transform.position;
			// Zero serves as the "no hit" marker that is checked below.
			blinkDestination = Vector3.zero;
			if (Util.CharacterRaycast(base.gameObject, GetAimRay(), out var hitInfo, 250f, LayerIndex.world.mask, QueryTriggerInteraction.UseGlobal))
			{
				blinkDestination = hitInfo.point;
			}
			if (blinkDestination == Vector3.zero)
			{
				// If the aim ray hits no world geometry within 250 units, the destination falls
				// back to 100 units straight ahead.
				blinkDestination = blinkStart + base.characterDirection.forward * 100f;
			}
			// The destination is snapped to the nearest ground node and raised by one unit, so the
			// body lands on walkable ground.
			blinkDestination = Utils.FindNearestNodePosition(blinkDestination, MapNodeGroup.GraphType.Ground) + Vector3.up;
			CreateBlinkEffect(Util.GetCorePosition(base.gameObject));
			if (base.isAuthority)
			{
				// bodyMachine is assigned only on the authority; OnExit reads it under the same
				// check.
				bodyMachine = EntityStateMachine.FindByCustomName(base.gameObject, "Body");
				bodyMachine.SetNextState(new Idle());
			}
		}

		/// <summary>
		/// Spawns the blink effect facing from the start toward the destination; it is called at
		/// both ends of the blink.
		/// </summary>
		private void CreateBlinkEffect(Vector3 origin)
		{
			EffectData effectData = new EffectData
			{
				origin = origin,
				rotation = Util.QuaternionSafeLookRotation(blinkDestination - blinkStart)
			};
			EffectManager.SpawnEffect(blinkPrefab, effectData, false);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (base.isAuthority)
			{
				// Velocity is zeroed every tick while hidden, so the body does not drift before or
				// after the teleport.
				base.characterMotor.velocity = Vector3.zero;
			}
			// hasBlinked makes the teleport happen once, at half the duration (0.75 s at attack
			// speed 1).
			if (!hasBlinked && base.fixedAge >= duration / 2f)
			{
				hasBlinked = true;
				TeleportHelper.TeleportBody(base.characterBody, blinkDestination, true);
				effectInstance = Object.Instantiate<GameObject>(blinkDestinationPrefab, blinkDestination, Quaternion.identity);
				// The destination particles last for the remaining half, so they end when the body
				// reappears.
				effectInstance.GetComponent<ScaleParticleSystemDuration>().newDuration = duration / 2f;
			}
			if (base.isAuthority && base.fixedAge >= duration)
			{
				outer.SetNextStateToMain();
			}
		}

		public override void OnExit()
		{
			if (effectInstance)
			{
				Destroy(effectInstance);
			}
			modelTransform.gameObject.SetActive(true);
			if (base.isAuthority)
			{
				bodyMachine.SetNextStateToMain();
			}
			base.gameObject.layer = originalLayer;
			base.characterMotor.Motor.RebuildCollidableLayers();
			characterModel.invisibilityCount--;
			hurtboxGroup.hurtBoxesDeactivatorCounter--;
			Util.PlaySound(endSoundString, base.gameObject);
			CreateBlinkEffect(Util.GetCorePosition(base.gameObject));
			// The model transform is fetched again so the overlay below is attached to the current
			// model.
			modelTransform = GetModelTransform();
			// Damage is dealt only on the server: the search keeps enemy hurtboxes within 25 units
			// of the core, one per entity, and only living ones.
			if (NetworkServer.active)
			{
				Vector3 corePosition = base.characterBody.corePosition;
				SphereSearch sphereSearch = new SphereSearch
				{
					mask = LayerIndex.entityPrecise.mask,
					origin = corePosition,
					radius = 25f
				};
				sphereSearch.RefreshCandidates();
				sphereSearch.FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(GetTeam()));
				sphereSearch.FilterCandidatesByDistinctHurtBoxEntities();
				Extensions.FilterByLiveEntities(sphereSearch);
				HurtBox[] hurtBoxes = sphereSearch.GetHurtBoxes();
				foreach (HurtBox hurtBox in hurtBoxes)
				{
					// Each hit deals 5 times damageStat and pushes the target away from the core
					// with a force of 2600.
					DamageInfo damageInfo = new DamageInfo
					{
						position = hurtBox.transform.position,
						attacker = base.gameObject,
						inflictor = base.gameObject,
						crit = RollCrit(),
						damage = damageStat * 5f,
						force = (hurtBox.transform.position - corePosition).normalized * 2600f,
						damageType = DamageTypeCombo.GenericSpecial
					};
					hurtBox.healthComponent.TakeDamage(damageInfo);
					// Each target also gets a bleed totalling 3.8 times damageStat over 5 seconds.
					InflictDotInfo dotInfo = new InflictDotInfo
					{
						attackerObject = base.gameObject,
						victimObject = hurtBox.healthComponent.gameObject,
						maxStacksFromAttacker = uint.MaxValue,
						dotIndex = DotController.DotIndex.Bleed,
						hitHurtBox = hurtBox,
						totalDamage = damageStat * 3.8f,
						duration = 5f,
						damageMultiplier = 1f
					};
					DotController.InflictDot(ref dotInfo);
				}
			}
			// The dissolve overlay fades its alpha from 1 to 0 over one second, then removes
			// itself.
			TemporaryOverlayInstance overlay = TemporaryOverlayManager.AddOverlay(modelTransform.gameObject);
			overlay.duration = 1f;
			overlay.destroyComponentOnEnd = true;
			overlay.originalMaterial = destealthMaterial;
			overlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
			overlay.animateShaderAlpha = true;
			overlay.AddToCharacterModel(characterModel);
			base.OnExit();
		}

		/// <summary>
		/// Returns PrioritySkill, a higher bar than the Skill level most of the document's other
		/// states return.
		/// </summary>
		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
}
