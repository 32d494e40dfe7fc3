/*
 * Sets up the character mod when BepInEx wakes the plugin. It binds two config entries, runs the
 * asset, prefab, unlockable and body setup, and then attaches four static handlers to game events.
 * The stat hook turns buffs into armor and a team-size damage bonus. The server damage hook
 * applies three modded damage types and spends orb buff stacks, the death hook summons a
 * construct, and the HUD hook builds the chained-skill and hook-indicator elements once per HUD.
 */
using BepInEx;
using BepInEx.Configuration;
using R2API;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sylas
{
    [BepInDependency("com.bepis.r2api")]
    [BepInPlugin("com.Sylas.Insurgent", "Insurgent", "1.0.0")]
    public class MainPlugin : BaseUnityPlugin
    {
        public static ConfigEntry<float> chainedDuration;
        public static ConfigEntry<bool> enableLeague;

        void Awake()
        {
            chainedDuration = Config.Bind("Insurgent", "Chained Duration", 20f, "Seconds that a stolen boss ability or elite element lasts.");
            enableLeague = Config.Bind("Insurgent", "League Skins", true, "Adds the League of Legends skins after Default and Mastery.");

            Assets.PopulateAssets();
            Prefabs.Init();
            Achievements.RegisterUnlockables();
            CharacterBodySetup.CreateCharacterBodies();

            RecalculateStatsAPI.GetStatCoefficients += GetStatCoefficients;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            HUD.onHudTargetChangedGlobal += OnHudTargetChanged;
        }

        private static void GetStatCoefficients(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // The two armor buffs stack, so a body with both gets +50 armor.
            if (body.HasBuff(Prefabs.armorBuff30)) args.armorAdd += 30f;
            if (body.HasBuff(Prefabs.armorBuff40)) args.armorAdd += 20f;
            // Adds one to the damage multiplier for each other member of the body's team: with
            // four members damageMultAdd rises by 3, making damage four times base, while a body
            // alone on its team gets 0.
            if (body.HasBuff(Prefabs.allyBoostDamage100)) args.damageMultAdd += TeamComponent.GetTeamMembers(body.teamComponent.teamIndex).Count - 1;
        }

        /// <summary>
        /// Each modded damage type is tested on its own, so a hit that carries several gets every
        /// matching effect; hits without an attacker body or a victim body are skipped.
        /// </summary>
        private static void OnServerDamageDealt(DamageReport report)
        {
            DamageInfo damageInfo = report.damageInfo;
            CharacterBody attackerBody = report.attackerBody;
            CharacterBody victimBody = report.victimBody;
            if (!attackerBody || !victimBody) return;

            if (damageInfo.HasModdedDamageType(Prefabs.overloadingDMG))
            {
                ShockBehaviour shock = victimBody.gameObject.AddComponent<ShockBehaviour>();
                shock.attacker = attackerBody.gameObject;
                // One ShockBehaviour is added per qualifying hit, even if the victim already has
                // one; its damage is 65% of the attacker's damage stat, so a stat of 12 gives 7.8.
                shock.damage = attackerBody.damage * 0.65f;
                shock.crit = damageInfo.crit;
                shock.target = victimBody.mainHurtBox;
            }
            if (damageInfo.HasModdedDamageType(Prefabs.mendingDMG))
            {
                victimBody.AddTimedBuff(RoR2Content.Buffs.Entangle, 3f);
                // Heals a tenth of the damage in the report, so a 200-damage hit heals 20.
                attackerBody.healthComponent.Heal(report.damageDealt * 0.1f, default(ProcChainMask));
            }
            if (damageInfo.HasModdedDamageType(Prefabs.voidDMG))
            {
                victimBody.AddTimedBuff(RoR2Content.Buffs.Entangle, 3f);
                InflictDotInfo collapse = new InflictDotInfo
                {
                    attackerObject = attackerBody.gameObject,
                    victimObject = victimBody.gameObject,
                    dotIndex = DotController.DotIndex.Fracture,
                    duration = 3f,
                    damageMultiplier = 1f
                };
                DotController.InflictDot(ref collapse);
                // This extra hit is 10% of full health plus shield and ignores armor, so 900
                // health and 100 shield take 100. It carries no modded types, so its own pass
                // through this handler skips the three branches above. Its inflictor is the
                // attacker, though, so it can still spend an orb below.
                victimBody.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attackerBody.gameObject,
                    inflictor = attackerBody.gameObject,
                    damage = victimBody.healthComponent.fullCombinedHealth * 0.1f,
                    position = damageInfo.position,
                    procCoefficient = 0f,
                    damageColorIndex = DamageColorIndex.Void,
                    damageType = DamageType.BypassArmor
                });
            }

            //Perfected: each hit spends an orb, which fires at the victim
            Behaviour behaviour = attackerBody.GetComponent<Behaviour>();
            int orbs = attackerBody.GetBuffCount(Prefabs.fireballCount);
            // Only hits whose inflictor is the attacker's own object spend an orb, one stack per
            // hit; the melee OverlapAttack in BasicMeleeSkillState is one such hit.
            if (behaviour && orbs > 0 && damageInfo.inflictor == attackerBody.gameObject)
            {
                attackerBody.RemoveBuff(Prefabs.fireballCount);
                DelayedLunarFire lunarFire = new GameObject("DelayedLunarFire").AddComponent<DelayedLunarFire>();
                // The highest orb fires first: with 3 stacks the fire uses position index 2 and
                // muzzle orbMuzzle3, and 2 stacks remain.
                lunarFire.transform.position = behaviour.GetOrbPosition(orbs - 1);
                lunarFire.muzzle = "orbMuzzle" + orbs;
                lunarFire.owner = attackerBody.gameObject;
                lunarFire.target = victimBody.gameObject;
                lunarFire.damage = attackerBody.damage * 2f;
                lunarFire.crit = damageInfo.crit;
            }
        }

        private static void OnCharacterDeath(DamageReport report)
        {
            CharacterBody attackerBody = report.attackerBody;
            // Any kill by a body that holds the spawnConstructs buff qualifies, because the
            // victim's team is not checked.
            if (!attackerBody || !attackerBody.HasBuff(Prefabs.spawnConstructs) || !report.victimBody) return;
            CharacterMaster construct = new MasterSummon
            {
                masterPrefab = Prefabs.Load<GameObject>("RoR2/DLC1/MinorConstructOnKill/MinorConstructOnKillMaster.prefab"),
                position = report.victimBody.corePosition,
                rotation = Quaternion.identity,
                summonerBodyObject = attackerBody.gameObject,
                ignoreTeamMemberLimit = true,
                teamIndexOverride = attackerBody.teamComponent.teamIndex
            }.Perform();
            // Thirty stacks each of BoostDamage and BoostHp, at +10% per stack in the base game,
            // give the construct four times its base damage and health.
            construct.inventory.GiveItemPermanent(RoR2Content.Items.BoostDamage, 30);
            construct.inventory.GiveItemPermanent(RoR2Content.Items.BoostHp, 30);
        }

        //the chained skill icon, its countdown and the hook indicator
        private static void OnHudTargetChanged(HUD hud)
        {
            // This fires on every target change, but the HUDTracker check means the elements are
            // built only once per HUD, and not before the HUD has a target body.
            if (!hud.targetBodyObject || hud.GetComponent<HUDTracker>()) return;
            HUDTracker tracker = hud.gameObject.AddComponent<HUDTracker>();
            tracker.skillRoot = NewElement("SylasChainedSkill", hud.transform);
            tracker.mpLocator = tracker.skillRoot.AddComponent<MPEventSystemLocator>();
            tracker.iconImage = NewElement("Icon", tracker.skillRoot.transform).AddComponent<RawImage>();
            tracker.text = NewElement("Countdown", tracker.skillRoot.transform).AddComponent<HGTextMeshProUGUI>();
            tracker.hookIndicator = NewElement("SylasHookIndicator", hud.transform);
            tracker.hookOn = NewElement("HookOn", tracker.hookIndicator.transform);
            tracker.skillRoot.SetActive(false);
            tracker.hookIndicator.SetActive(false);
        }

        private static GameObject NewElement(string name, Transform parent)
        {
            GameObject element = new GameObject(name);
            // With false, the child keeps default local position, rotation and scale, so it sits
            // at the parent's origin.
            element.transform.SetParent(parent, false);
            return element;
        }
    }
}
