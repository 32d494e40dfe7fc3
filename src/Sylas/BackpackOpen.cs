/*
 * An entity state that opens a container: it plays the opening animation and sound, then drops
 * three random items spaced evenly across the opening time. Each droplet is thrown in a different
 * direction around the drop point. Once the last item is out, the authority moves the object into
 * the barrel Opened state.
 */
using System.Collections.Generic;
using EntityStates;
using EntityStates.ScavBackpack;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Sylas
{
	public class BackpackOpen : BaseSkillState
	{
		public float duration;

		private int maxItemDropCount = 3;

		private int itemDropCount;

		private float timeBetweenDrops;

		private float stopwatch;

		private Transform dropPoint;

		private Vector3 dropVelocity;

		public override void OnEnter()
		{
			base.OnEnter();
			duration = Opening.duration / attackSpeedStat;
			PlayAnimation("Body", Opening.OpeningStateHash);
			// Splits the opening time into equal gaps, so the third drop comes at about the end of
			// it.
			timeBetweenDrops = duration / maxItemDropCount;
			if (base.sfxLocator)
			{
				Util.PlaySound(base.sfxLocator.openSound, base.gameObject);
			}
			dropPoint = GetComponent<ChestBehavior>().dropTransform;
			// Launch velocity is 10 up plus 15 along the drop point's forward axis; Drop turns it
			// after each throw.
			dropVelocity = Vector3.up * 10f + dropPoint.forward * 15f;
		}

		private void Drop()
		{
			itemDropCount++;
			Quaternion rotation = Quaternion.AngleAxis(360f / maxItemDropCount, Vector3.up);
			// itemDropCount has already been raised, so the first two drops use the tier 1 list
			// and the third uses tier 2.
			List<PickupIndex> dropList = itemDropCount < maxItemDropCount ? Run.instance.availableTier1DropList : Run.instance.availableTier2DropList;
			PickupIndex pickupIndex = dropList[RoR2Application.rng.RangeInt(0, dropList.Count)];
			if (NetworkServer.active)
			{
				PickupDropletController.CreatePickupDroplet(new UniquePickup(pickupIndex), dropPoint.position + Vector3.up * 1.5f, dropVelocity, false);
			}
			// Turns the velocity 120 degrees (360 / 3) about vertical, so the three droplets fan
			// out around the drop point.
			dropVelocity = rotation * dropVelocity;
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			stopwatch += Time.fixedDeltaTime;
			if (stopwatch >= timeBetweenDrops)
			{
				stopwatch = 0f;
				Drop();
			}
			// Only the authority leaves the state, and only after the third drop.
			if (base.isAuthority && itemDropCount >= maxItemDropCount)
			{
				outer.SetNextState(new EntityStates.Barrel.Opened());
			}
		}
	}
}
