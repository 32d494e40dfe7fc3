/*
 * Summons helper drones over time. On entry it plays the spawn animation, sound and effect. It
 * then calls Spawn every 10 / attackSpeed seconds, and the authority ends the state once five
 * spawns have been counted. The stopwatch starts at 99, so the first summon happens on the first
 * tick.
 */
using EntityStates;
using RoR2;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;

namespace Sylas
{
	internal class SpecialSolusControlUnit : BaseSkillState
	{
		private float spawnRate = 10f;

		private float stopwatch = 99f;

		private int spawnCount;

		private int maxSpawns = 5;

		public override void OnEnter()
		{
			base.OnEnter();
			PlayAnimation("Gesture, Override", "Warcry", "Special", 0.8f);
			AkSoundEngine.PostEvent("Play_roboBall_spawn", base.gameObject);
			EffectData effectData = new EffectData
			{
				origin = base.characterBody.corePosition,
				scale = EntityStates.RoboBallBoss.SpawnState.spawnEffectRadius
			};
			EffectManager.SpawnEffect(EntityStates.RoboBallBoss.SpawnState.spawnEffectPrefab, effectData, false);
		}

		private void Spawn()
		{
			// The count rises on every peer, even though summoning happens only on the server, so
			// an authority that is not the server still reaches maxSpawns.
			spawnCount++;
			if (NetworkServer.active)
			{
				MasterSummon summon = new MasterSummon();
				summon.masterPrefab = Prefabs.Load<GameObject>("RoR2/Base/RoboBallBoss/RoboBallMiniMaster.prefab");
				// Each drone appears at the air node nearest the caster.
				summon.position = Utils.FindNearestNodePosition(base.transform.position, MapNodeGroup.GraphType.Air);
				summon.rotation = Quaternion.LookRotation(base.characterDirection.forward);
				summon.summonerBodyObject = base.gameObject;
				// The summon ignores the team member limit, copies the caster's inventory and
				// joins the caster's team.
				summon.ignoreTeamMemberLimit = true;
				summon.inventoryToCopy = base.characterBody.inventory;
				summon.teamIndexOverride = GetTeam();
				CharacterMaster mini = summon.Perform();
				CharacterBody body = mini.GetBody();
				// GetBody can return nothing, so the buff is added only when a body exists.
				if (body)
				{
					body.AddBuff(Prefabs.allyBoostDamage100);
				}
				if (mini.inventory)
				{
					// These items are added on top of the copied inventory.
					mini.inventory.GiveItemPermanent(RoR2Content.Items.HealthDecay, 30);
					mini.inventory.GiveItemPermanent(RoR2Content.Items.BoostDamage, 30);
					mini.inventory.GiveItemPermanent(RoR2Content.Items.BoostHp, 10);
				}
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			stopwatch += Time.fixedDeltaTime;
			if (stopwatch >= spawnRate / attackSpeedStat)
			{
				stopwatch = 0f;
				Spawn();
			}
			// At attack speed 1, spawns come at about 0, 10, 20, 30 and 40 s, so the state lasts
			// about 40 s.
			if (base.isAuthority && spawnCount >= maxSpawns)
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
			return InterruptPriority.PrioritySkill;
		}
	}
}
