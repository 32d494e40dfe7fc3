/*
 * The server spawns a scavenger backpack at the ground node nearest the character, and the state
 * returns to main after 0.35 s on the authority.
 */
using EntityStates;
using RoR2;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;

namespace Sylas
{
	internal class SpecialScavenger : BaseSkillState
	{
		private float duration = 0.35f;

		public override void OnEnter()
		{
			base.OnEnter();
			if (NetworkServer.active)
			{
				// NetworkServer.Spawn replicates the new object to clients; clients skip this
				// branch and get it through that replication.
				NetworkServer.Spawn(Object.Instantiate<GameObject>(Prefabs.scavBackpack, Utils.FindNearestNodePosition(base.transform.position, MapNodeGroup.GraphType.Ground), Quaternion.identity));
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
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
