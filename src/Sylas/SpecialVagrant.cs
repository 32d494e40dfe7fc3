/*
 * A charged nova. The charge lasts 3 / attackSpeed seconds, with a charging sound and an area
 * indicator scaled to the nova radius. Fire runs from OnExit only when the state has lasted the
 * full charge, so an interrupted charge never fires. Fire plays the nova sound, flash and
 * energized overlay on every peer, and the authority fires a blast dealing 20 times damageStat to
 * everything in the radius.
 */
using EntityStates;
using EntityStates.VagrantMonster;
using RoR2;
using UnityEngine;

namespace Sylas
{
	internal class SpecialVagrant : BaseSkillState
	{
		private float duration = 3f;

		private uint ID;

		private GameObject areaIndicatorInstance;

		public override void OnEnter()
		{
			base.OnEnter();
			// At attack speed 1.5 the charge takes 2 seconds.
			duration /= attackSpeedStat;
			// The sound ID is stored so OnExit can stop the charging sound.
			ID = Util.PlayAttackSpeedSound(EntityStates.VagrantMonster.ChargeMegaNova.chargingSoundString, base.gameObject, attackSpeedStat);
			Transform centerChild = FindModelChild("center");
			// The indicator is parented to the "center" child so it follows the body during the
			// charge.
			areaIndicatorInstance = Object.Instantiate<GameObject>(EntityStates.VagrantMonster.ChargeMegaNova.chargingEffectPrefab, centerChild.position, centerChild.rotation, centerChild);
			areaIndicatorInstance.transform.localScale = Vector3.one * EntityStates.VagrantMonster.ChargeMegaNova.novaRadius;
			// The particles last as long as the charge.
			areaIndicatorInstance.GetComponent<ScaleParticleSystemDuration>().newDuration = duration;
			PlayAnimation("Gesture, Override", "Warcry", "Special", duration);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (base.isAuthority && base.fixedAge >= duration)
			{
				outer.SetNextStateToMain();
			}
		}

		private void Fire()
		{
			Util.PlaySound(EntityStates.VagrantMonster.FireMegaNova.novaSoundString, base.gameObject);
			EffectManager.SimpleMuzzleFlash(EntityStates.VagrantMonster.FireMegaNova.novaEffectPrefab, base.gameObject, "center", false);
			Transform modelTransform = GetModelTransform();
			// The overlay is skipped when there is no model.
			if (modelTransform)
			{
				TemporaryOverlayInstance overlay = TemporaryOverlayManager.AddOverlay(modelTransform.gameObject);
				overlay.duration = 3f;
				overlay.animateShaderAlpha = true;
				overlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
				overlay.destroyComponentOnEnd = true;
				overlay.originalMaterial = Prefabs.Load<Material>("RoR2/Base/Vagrant/matVagrantEnergized.mat");
				overlay.AddToCharacterModel(modelTransform.GetComponent<CharacterModel>());
			}
			if (base.isAuthority)
			{
				// With FalloffModel.None, every target in the radius takes the full 20 times
				// damageStat.
				BlastAttack blastAttack = new BlastAttack
				{
					attacker = base.gameObject,
					baseDamage = damageStat * 20f,
					baseForce = EntityStates.VagrantMonster.FireMegaNova.novaForce,
					bonusForce = Vector3.zero,
					attackerFiltering = AttackerFiltering.NeverHitSelf,
					crit = RollCrit(),
					damageColorIndex = DamageColorIndex.Default,
					damageType = DamageTypeCombo.GenericSpecial,
					falloffModel = BlastAttack.FalloffModel.None,
					inflictor = base.gameObject,
					position = base.transform.position
				};
				blastAttack.procChainMask = default(ProcChainMask);
				// A proc coefficient of 3 is larger than that of a standard 1.0 hit.
				blastAttack.procCoefficient = 3f;
				blastAttack.radius = EntityStates.VagrantMonster.ChargeMegaNova.novaRadius;
				blastAttack.teamIndex = GetTeam();
				blastAttack.impactEffect = EffectCatalog.FindEffectIndexFromPrefab(EntityStates.VagrantMonster.FireMegaNova.novaImpactEffectPrefab);
				blastAttack.Fire();
			}
		}

		public override void OnExit()
		{
			// The charging sound is stopped before the nova sound plays.
			AkSoundEngine.StopPlayingID(ID);
			if (areaIndicatorInstance)
			{
				EntityState.Destroy(areaIndicatorInstance);
			}
			// The nova fires only if the charge finished; if the state is interrupted early, it
			// exits without firing.
			if (base.fixedAge >= duration)
			{
				Fire();
			}
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Skill;
		}
	}
}
