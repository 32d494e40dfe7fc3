/*
 * Summons two allied beetle guards near the caster as the beetle queen power. On the server each
 * guard is placed at a random ground node, copies the caster's inventory and gets extra item
 * stacks. When the caster is elite, each guard also receives the last stolen elite buff, with an
 * orb effect flying to it. The state ends after 0.6 s scaled by attack speed.
 */
using EntityStates;
using RoR2;
using R2API;
using UnityEngine;
using EntityStates.BeetleQueenMonster;
using UnityEngine.Networking;

namespace Sylas
{
    internal class SpecialBeetleQueen : BaseSkillState
    {
        private float duration = 0.6f;

        public override void OnEnter()
        {
            base.OnEnter();

            // Attack speed shortens both state and animation, e.g. 0.6 / 2 = 0.3 s.
            this.duration /= base.attackSpeedStat;
            base.PlayAnimation("Gesture, Override", "Warcry", "Special", this.duration, 0f);

            Behaviour behaviour = base.GetComponent<Behaviour>();
            // Elite last stored on Behaviour; None skips adding a buff to the guards.
            BuffIndex crown = behaviour.lastEliteUsed;

            if (NetworkServer.active)
            {
                var center = FindModelChild("center");
                var spawnPosition = transform.position;
                for (var i = 0; i < 2; i++)
                {
                    // Each guard gets its own offset of up to 25 on x and z, which
                    // FindNearestNodePosition then snaps to a ground node.
                    var xOffset = RoR2Application.rng.RangeFloat(-25f, 25f);
                    var zOffset = RoR2Application.rng.RangeFloat(-25f, 25f);
                    // ignoreTeamMemberLimit lets the guards spawn on a full team, and
                    // teamIndexOverride puts them on the caster's team.
                    var spawnRequest = new MasterSummon
                    {
                        masterPrefab = Prefabs.Load<GameObject>("RoR2/Base/BeetleGland/BeetleGuardAllyMaster.prefab"),
                        position = Utils.FindNearestNodePosition(spawnPosition + new Vector3(xOffset, 0, zOffset), RoR2.Navigation.MapNodeGroup.GraphType.Ground),
                        rotation = Quaternion.LookRotation(base.characterDirection.forward),
                        summonerBodyObject = gameObject,
                        ignoreTeamMemberLimit = true,
                        inventoryToCopy = base.characterBody.inventory,
                        teamIndexOverride = base.GetTeam()
                    };

                    var summon = spawnRequest.Perform();
                    if (summon.inventory)
                    {
                        // These stacks are added after the inventory copy, on top of the copied
                        // items.
                        summon.inventory.GiveItemPermanent(RoR2Content.Items.HealthDecay, 30);
                        summon.inventory.GiveItemPermanent(RoR2Content.Items.BoostDamage, 30);
                        summon.inventory.GiveItemPermanent(RoR2Content.Items.BoostHp, 10);
                    }

                    // Guards only get the crown and the orb when the caster's body is elite.
                    if (base.characterBody.isElite)
                    {
                        var summonBody = summon.GetBody();
                        if (summonBody)
                        {
                            if (crown != BuffIndex.None)
                            {
                                summonBody.AddBuff(crown);
                            }

                            // Orb flight time is distance over the ward orb speed, e.g. 30 m at a
                            // speed of 10 takes 3 s.
                            var effectData = new EffectData
                            {
                                origin = center.position,
                                genericFloat = Vector3.Distance(center.position, summonBody.corePosition) / SpawnWards.orbTravelSpeed
                            };

                            effectData.SetHurtBoxReference(summonBody.mainHurtBox);
                            // True sends the effect to clients, since this block runs only on the
                            // server.
                            EffectManager.SpawnEffect(Prefabs.Load<GameObject>("Prefabs/Effects/OrbEffects/BeetleWardOrbEffect"), effectData,
                                true);
                        }
                    }
                }
            }

            // Sound plays on every peer, outside the server-only block.
            Util.PlaySound(SummonEggs.attackSoundString, base.gameObject);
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
