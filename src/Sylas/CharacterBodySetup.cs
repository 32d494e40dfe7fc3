/*
 * Builds and registers a playable survivor by cloning a template body and master prefab, swapping
 * the cloned model for one loaded from the mod's asset bundle, and filling in stats, text tokens,
 * elite crown displays, skins, hurtboxes, hitboxes, sounds, state machines and skills.
 * CreateCharacterBodies is the entry point. It registers the entity state types first.
 * CreateSurvivorPrefab then gets the body from CreateBodyPrefab, tunes its stats and muzzle
 * anchors, builds the SurvivorDef and master in CreateSurvivorDef, and fills the passive and the
 * four skill slots. Every survivor token comes from the SURVIVORNAMEKEY prefix plus the
 * space-stripped, upper-cased name, so the name given to CreateBodyPrefab and the prefab name read
 * back in CreateSurvivorDef must agree. The static baseBody and baseMaster prefabs are loaded once
 * at static initialization and are used as clone templates.
 */
using BepInEx.Configuration;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Sylas
{
    /// <summary>
    /// Holds only static members. The methods work by mutating one body prefab that is passed
    /// between them, so the call order inside CreateSurvivorPrefab matters.
    /// </summary>
    internal class CharacterBodySetup
    {
        internal const bool melee = true;

        /// <summary>
        /// Display name of the survivor. CreateBodyPrefab strips its spaces to name the prefab
        /// ("InsurgentBody") and upper-cases it for tokens ("SYLAS_INSURGENT_NAME").
        /// </summary>
        internal const string SURVIVORNAME = "Insurgent";

        /// <summary>
        /// Prefix for the survivor and skill tokens built here. It already ends in an underscore,
        /// so keys that start with one give a double underscore: "SYLAS_" + "_M1" is "SYLAS__M1".
        /// </summary>
        internal const string SURVIVORNAMEKEY = "SYLAS_";

        /// <summary>
        /// Template body loaded once. CreateBodyPrefab clones it for the survivor and later reads
        /// its CameraTargetParams.cameraParams again for the clone.
        /// </summary>
        internal static GameObject baseBody = Prefabs.Load<GameObject>("RoR2/Base/Merc/MercBody.prefab");

        /// <summary>
        /// Template master. CreateSurvivorDef clones it and points the clone's bodyPrefab at the
        /// new body.
        /// </summary>
        internal static GameObject baseMaster = Prefabs.Load<GameObject>("RoR2/Base/Merc/MercMonsterMaster.prefab");

        /// <summary>
        /// Color32 channels are bytes, so the conversion to Color divides by 255: 245 becomes about
        /// 0.961, 181 about 0.710 and 37 about 0.145. CreateBodyPrefab writes this into bodyColor,
        /// and CreateSurvivorDef reads it back as the survivor's primaryColor.
        /// </summary>
        internal static Color characterColor = new Color32(245, 181, 37, 255); //main yellow

        /// <summary>
        /// State registration runs first, so the entity state types used by the skill defs and
        /// state machines are already added as content when the prefab is built.
        /// </summary>
        internal static void CreateCharacterBodies()
        {
            RegisterStates();
            CreateSurvivorPrefab();
        }

        /// <summary>
        /// Clones the body and overrides its stats. It adds muzzle anchors and swaps the orb child
        /// entries for hidden lunar effects. Then it registers the SurvivorDef and master, and
        /// fills the passive and the four skill slots. The skill setups must come after
        /// CreateBodyPrefab, which destroys the GenericSkills inherited from the cloned body.
        /// </summary>
        internal static void CreateSurvivorPrefab()
        {
            // Mass 100 with large false gives a Human hull, normal landing and footstep sounds,
            // and the small footstep dust. flying keeps its default of false, so no Flight state
            // machine is added.
            GameObject characterPrefab = CreateBodyPrefab(SURVIVORNAME, characterColor, 100, false);

            // Only the tracking range of the added component is configured here: 65 units.
            Behaviour sylasBehaviour = characterPrefab.AddComponent<Behaviour>(); //behaviour

            sylasBehaviour.maxTrackingDistance = 65f; 

            CharacterBody characterBody = characterPrefab.GetComponent<CharacterBody>(); //stats

            // Overrides the value inherited from the cloned body.
            characterBody.mainRootSpeed = 0f; 

            // Each stat follows base + per-level value × (level − 1). At level 10, max health is
            // 110 + 23 × 9 = 317.
            characterBody.baseMaxHealth = 110f;
            characterBody.levelMaxHealth = 23f;

            // Regen grows by more per level than its base value. At level 10 it is 1.55 + 1.66 × 9
            // = 16.49 before items.
            characterBody.baseRegen = 1.55f;
            characterBody.levelRegen = 1.66f;

            // Both base and per-level shield are zero, so shield comes only from items or effects.
            characterBody.baseMaxShield = 0f;
            characterBody.levelMaxShield = 0f;

            // Movement speed stays at 7 at every level. Sprinting multiplies it by the 1.45 set
            // below, giving 10.15.
            characterBody.baseMoveSpeed = 7f;
            characterBody.levelMoveSpeed = 0f;

            characterBody.baseAcceleration = 110f;

            // A single jump with power 15, not scaled by level.
            characterBody.baseJumpPower = 15f;
            characterBody.levelJumpPower = 0f;

            // At level 10, damage is 13 + 3.77 × 9 = 46.93.
            characterBody.baseDamage = 13f;
            characterBody.levelDamage = 3.77f;

            characterBody.baseAttackSpeed = 1f;
            characterBody.levelAttackSpeed = 0f;

            characterBody.baseCrit = 1f;
            characterBody.levelCrit = 0f;

            // At level 10, armor rises from 10 to 10 + 1.22 × 9 = 20.98.
            characterBody.baseArmor = 10f;
            characterBody.levelArmor = 1.22f;

            characterBody.baseJumpCount = 1;

            characterBody.sprintingSpeedMultiplier = 1.45f;

            // CreateBodyPrefab filled health from baseMaxHealth while it still held the cloned
            // body's value. This line re-syncs starting health with the 110 set above.
            characterPrefab.GetComponent<HealthComponent>().health = characterBody.baseMaxHealth;

            // A second ChildLocator, on the body root and separate from the model's. It exposes
            // only the two muzzle anchors built below.
            ChildLocator childLocator = characterPrefab.AddComponent<ChildLocator>(); //childLocator

            // Anchor 1.1 units above the body root. Its child sits 8 units forward of it, so the
            // child is at (0, 1.1, 8) relative to the body, and both keep identity rotation.
            GameObject orbRoot = new GameObject("VoidlingMuzzleRoot"); //orbs

            orbRoot.transform.parent = characterPrefab.transform; 
            orbRoot.transform.localPosition = Vector3.up * 1.1f;
            orbRoot.transform.localRotation = Quaternion.identity;
            orbRoot.transform.localScale = Vector3.one;

            GameObject laserRoot = new GameObject("VoidlingMuzzle");

            laserRoot.transform.parent = orbRoot.transform;
            laserRoot.transform.localPosition = Vector3.forward * 8f;
            laserRoot.transform.localRotation = Quaternion.identity;
            laserRoot.transform.localScale = Vector3.one;

            // Replaces the pair array as a whole. Lookups by these two names on the body-root
            // locator return the transforms just built.
            childLocator.transformPairs = new ChildLocator.NameTransformPair[]
            {
                new ChildLocator.NameTransformPair
                {
                    name = "VoidlingMuzzleRoot",
                    transform = orbRoot.transform
                },

                new ChildLocator.NameTransformPair
                {
                    name = "VoidlingMuzzle",
                    transform = laserRoot.transform
                }
            };

            // The model's own locator, distinct from the body-root one above. Each orbMuzzle child
            // must exist on it, or orbTransform.position below throws on a null transform.
            ChildLocator modelChildLocator = characterPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>(); //this is only for the lunar muzzle effect

            // For orbMuzzle1 to orbMuzzle3, the loop spawns a lunar muzzle effect at the orb,
            // parents it there and hides it. It then repoints the locator entry to the effect, so
            // FindChild("orbMuzzle2") afterwards returns the hidden effect rather than the
            // original orb transform.
            for (int i = 0; i < 3; i++)
            {
                string childName = "orbMuzzle" + (i + 1);

                Transform orbTransform = modelChildLocator.FindChild(childName);

                // Spawned at the orb's world position with identity rotation. Setting the parent
                // afterwards keeps that world position.
                GameObject lunarGameObject = UnityEngine.Object.Instantiate(Prefabs.lunarMuzzleEffect, orbTransform.position, Quaternion.identity);

                lunarGameObject.transform.parent = orbTransform;
                // Left inactive. Whatever looks it up through the locator has to activate it.
                lunarGameObject.SetActive(false);

                // Overwrites the entry's transform in place and keeps its name, so the child name
                // now resolves to the effect object.
                modelChildLocator.transformPairs[modelChildLocator.FindChildIndex(childName)].transform = lunarGameObject.transform;
            }

            // The SurvivorDef stores a reference to this same prefab object, so the skill setups
            // that follow still apply to what it registers.
            CreateSurvivorDef(characterPrefab);

            // Each of these calls fills a different slot of the same SkillLocator. They run after
            // CreateBodyPrefab destroyed the body's inherited GenericSkills.
            PassiveSetup(characterPrefab);
            PrimarySetup(characterPrefab);
            SecondarySetup(characterPrefab);
            UtilitySetup(characterPrefab);
            SpecialSetup(characterPrefab);
        }

        /// <summary>
        /// Registers the survivor's text tokens, a display model, the SurvivorDef and a cloned
        /// master, all derived from the body prefab's name.
        /// </summary>
        internal static void CreateSurvivorDef(GameObject characterPrefab)
        {
            CharacterBody characterBody = characterPrefab.GetComponent<CharacterBody>(); //(charaterPrefab.NAME)Body

            // CreateBodyPrefab named the prefab nonSpacedName + "Body". So "InsurgentBody" becomes
            // "Insurgent" here and "INSURGENT" below, giving tokens such as
            // "SYLAS_INSURGENT_OUTRO" that line up with the _NAME and _SUBTITLE tokens the body
            // already references.
            string name = characterPrefab.name.Replace("Body", String.Empty);

            string upperName = name.Replace(" ", String.Empty).ToUpper();

            string description = " <style=cSub>" +
                "\r\n\r\n< ! > " +
                "\r\n\r\n< ! > " +
                "\r\n\r\n< ! > " +
                "\r\n\r\n< ! > " +
                "\r\n\r\n";

            string outro = "..and so he left, free at last.";

            string oops = "..and so he vanished, salvation beyond his reach.";

            LanguageAPI.Add(SURVIVORNAMEKEY + upperName + "_DESCRIPTION", description);

            // This _SUBTITLE token is the one CreateBodyPrefab wrote into the body's
            // subtitleNameToken.
            LanguageAPI.Add(SURVIVORNAMEKEY + upperName + "_SUBTITLE", "Unbound");

            LanguageAPI.Add(SURVIVORNAMEKEY + upperName + "_OUTRO", outro);

            LanguageAPI.Add(SURVIVORNAMEKEY + upperName + "_FAIL", oops);

            // Clones the whole ModelBase, which holds both the model and AimOrigin, as
            // "InsurgentDisplay" without network registration, and uses it as the SurvivorDef's
            // display prefab.
            GameObject displayModel = PrefabAPI.InstantiateClone(characterPrefab.GetComponent<ModelLocator>().modelBaseTransform.gameObject, name + "Display", false);

            Animator displayModelAnimator = displayModel.GetComponentInChildren<Animator>();

            // Replaces whatever controller the cloned model had with the bundle's displayAnimator
            // controller.
            displayModelAnimator.runtimeAnimatorController = Assets.Load<RuntimeAnimatorController>("displayAnimator");

            // Removes the HurtBoxGroup found on the object that carries the display's Animator.
            // Object.Destroy takes effect at the end of the frame.
            UnityEngine.Object.Destroy(displayModelAnimator.GetComponent<HurtBoxGroup>());

            SurvivorDef newSurvivor = ScriptableObject.CreateInstance<SurvivorDef>();

            // cachedName and displayNameToken both use the _NAME token registered in
            // CreateBodyPrefab.
            newSurvivor.cachedName = SURVIVORNAMEKEY + upperName + "_NAME";

            newSurvivor.displayNameToken = SURVIVORNAMEKEY + upperName + "_NAME";

            // No unlockable is attached, so nothing has to be unlocked to pick this survivor.
            newSurvivor.unlockableDef = null;

            newSurvivor.descriptionToken = SURVIVORNAMEKEY + upperName + "_DESCRIPTION";

            newSurvivor.primaryColor = characterBody.bodyColor;

            newSurvivor.bodyPrefab = characterPrefab;

            newSurvivor.displayPrefab = displayModel;

            newSurvivor.outroFlavorToken = SURVIVORNAMEKEY + upperName + "_OUTRO";

            // Sort key that places this survivor among the others in the selection list.
            newSurvivor.desiredSortPosition = 22f;

            newSurvivor.mainEndingEscapeFailureFlavorToken = SURVIVORNAMEKEY + upperName + "_FAIL";

            ContentAddition.AddSurvivorDef(newSurvivor);

            // Network-registered clone named "InsurgentMaster". It is added as content before its
            // bodyPrefab is set, but the later assignment changes the same registered object.
            GameObject newMaster = PrefabAPI.InstantiateClone(baseMaster, name + "Master", true);

            ContentAddition.AddMaster(newMaster);

            CharacterMaster characterMaster = newMaster.GetComponent<CharacterMaster>();

            characterMaster.bodyPrefab = characterPrefab;
        }

        /// <summary>
        /// Adds every custom entity state type as content so the game can create and network these
        /// states by type. The out flag that reports success is discarded each time.
        /// </summary>
        internal static void RegisterStates()
        {
            ContentAddition.AddEntityState<Primary>(out bool _);
            ContentAddition.AddEntityState<Secondary>(out bool _);
            ContentAddition.AddEntityState<Utility>(out bool _);
            ContentAddition.AddEntityState<UtilityHook>(out bool _);
            ContentAddition.AddEntityState<UtilityAttack>(out bool _);
            ContentAddition.AddEntityState<UtilitySlam>(out bool _);
            ContentAddition.AddEntityState<Special>(out bool _);
            ContentAddition.AddEntityState<CharacterMain>(out bool _);
            ContentAddition.AddEntityState<MeleeSkillState>(out bool _);
            ContentAddition.AddEntityState<BasicMeleeSkillState>(out bool _);
            ContentAddition.AddEntityState<SpecialAlphaConstruct>(out bool _);
            ContentAddition.AddEntityState<SpecialBeetleQueen>(out bool _);
            ContentAddition.AddEntityState<SpecialDunestrider>(out bool _);
            ContentAddition.AddEntityState<SpecialTitan>(out bool _);
            ContentAddition.AddEntityState<SpecialGrandparent>(out bool _);
            ContentAddition.AddEntityState<SpecialGrovetender>(out bool _);
            ContentAddition.AddEntityState<SpecialImpOverlord>(out bool _);
            ContentAddition.AddEntityState<SpecialMagmaWorm>(out bool _);
            ContentAddition.AddEntityState<SpecialMithrix>(out bool _);
            ContentAddition.AddEntityState<SpecialOverloadingWorm>(out bool _);
            ContentAddition.AddEntityState<SpecialScavenger>(out bool _);
            ContentAddition.AddEntityState<BackpackOpen>(out bool _);
            ContentAddition.AddEntityState<SpecialSolusControlUnit>(out bool _);
            ContentAddition.AddEntityState<SpecialVagrant>(out bool _);
            ContentAddition.AddEntityState<SpecialVoidDevastator>(out bool _);
            ContentAddition.AddEntityState<SpecialVoidling>(out bool _);
        }

        /// <summary>
        /// Enables the SkillLocator's passive slot. Its tokens are fixed strings rather than
        /// SURVIVORNAMEKEY-based, and the strings in the LanguageAPI.Add calls must match the
        /// fields set below.
        /// </summary>
        internal static void PassiveSetup(GameObject characterPrefab)
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("SYLAS__PASSIVE_NAME", "Petricite Burst");
            LanguageAPI.Add("SYLAS__PASSIVE_DESCRIPTION", $"Skills are upgraded by stealing abilities from <style=cIsDamage>Bosses</style> and <style=cIsDamage>Elite</style> aspects.");

            skillLocator.passiveSkill.enabled = true;
            skillLocator.passiveSkill.skillNameToken = "SYLAS__PASSIVE_NAME";
            skillLocator.passiveSkill.skillDescriptionToken = "SYLAS__PASSIVE_DESCRIPTION";
            // Loaded by asset name from the mod bundle. LoadAsset yields null if no asset has that
            // name.
            skillLocator.passiveSkill.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("passive");
        }

        /// <summary>
        /// Registers the primary's name, description and keyword tokens. It builds a SkillDef whose
        /// activation state is Primary and makes it the primary slot.
        /// </summary>
        internal static void PrimarySetup(GameObject characterPrefab)
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            // With the prefix, this key yields the tokens "SYLAS__M1", "SYLAS__M1_DESCRIPTION" and
            // "SYLAS__M1_KEYWORD".
            string key = "_M1";

            LanguageAPI.Add(SURVIVORNAMEKEY + key, "Chain Slash");
            LanguageAPI.Add(SURVIVORNAMEKEY + key + "_DESCRIPTION", $"<style=cIsUtility>Agile</style>. Whip forward for <style=cIsDamage>220% damage</style>. Every 3rd hit slams the ground in the aim direction for <style=cIsDamage>340% damage</style>. <style=cIsUtility>The slam effect changes based on the chained element</style>. Recharges the <style=cIsUtility>cooldown</style> of Chain Lash on hit by <style=cIsUtility>0.5s</style>.");
            // One concatenated token holds every keyword entry, with blank lines between them.
            LanguageAPI.Add(SURVIVORNAMEKEY + key + "_KEYWORD", "<style=cKeywordName>Blazing</style><style=cSub><style=cIsDamage>Ignite</style>. Fire explosion that deals <style=cIsDamage>400% damage</style>.\r\n\r\n" +
                "<style=cKeywordName>Glacial</style><style=cSub><style=cIsUtility>Freezing</style>. Ice explosion that deals <style=cIsDamage>350% damage</style>.\r\n\r\n" +
                "<style=cKeywordName>Mending</style><style=cSub><style=cIsUtility>Entangle</style> enemies for <style=cIsUtility>3s</style> and <style=cIsHealing>heal</style> for <style=cIsHealing>10%</style> of the damage dealt.\r\n\r\n" +
                "<style=cKeywordName>Overloading</style><style=cSub>Shock explosion that <style=cIsDamage>stuns</style> and deals <style=cIsDamage>65% damage</style> per second for <style=cIsUtility>5s</style>.\r\n\r\n" +
                "<style=cKeywordName>Malachite</style><style=cSub>An explosion that deals <style=cIsDamage>200% damage</style> and releases <style=cIsDamage>4</style> spiked balls.\r\n\r\n" +
                "<style=cKeywordName>Celestine</style><style=cSub>Spawn a Celestine zone that <style=cIsUtility>cloaks</style> allies. Enemies are <style=cIsUtility>slowed</style> and have their damage <style=cIsHealth>reduced</style> by <style=cIsHealth>20%</style>.\r\n\r\n" +
                "<style=cKeywordName>Void</style><style=cSub><style=cIsDamage>Collapse</style> and <style=cIsUtility>entangle</style> on hit, and deals <style=cIsHealth>10%</style> of the targets <style=cIsHealth>health</style>.\r\n\r\n" +
                "<style=cKeywordName>Perfected</style><style=cSub>Leave a pool of blue flames that deals <style=cIsHealth>2.5%</style> of the targets <style=cIsHealth>health</style> per second for <style=cIsUtility>10s</style>.\r\n\r\n" +
                "<style=cKeywordName>Gilded</style><style=cSub>Gain <style=cIsDamage>Aurelionite’s Blessing</style> for <style=cIsUtility>5s</style>, which grants <style=cIsHealing>30 armor</style> <style=cIsDamage>+10% gold</style>.\r\n\r\n" +
                "<style=cKeywordName>Twisted</style><style=cSub>Deflect nearby projectiles, dealing damage equal to <style=cIsHealth>2.5%</style> of the attackers <style=cIsHealth>health</style>.\r\n\r\n");

            // Runs Primary on the "Weapon" state machine. Unlike the other slots, it uses
            // InterruptPriority.Any, passes 0 where the others pass 1, and ends with two keyword
            // tokens: the shared "KEYWORD_AGILE" and this skill's own.
            SkillDef primarySkillDef = Utils.NewSkillDef<SkillDef>
                (
                    typeof(Primary),
                    "Weapon",
                    0,
                    0f,

                    true,
                    false,
                    true,
                    EntityStates.InterruptPriority.Any,
                    true,
                    false,
                    false,
                    0,
                    0,
                    0,

                    Assets.MainAssetBundle.LoadAsset<Sprite>("primary"),
                    SURVIVORNAMEKEY + key,
                    SURVIVORNAMEKEY + key + "_DESCRIPTION",

                    "KEYWORD_AGILE",
                    SURVIVORNAMEKEY + key + "_KEYWORD"
                );

            // The SkillLocator's primary slot points at the GenericSkill that
            // Utils.NewGenericSkill returns for this prefab and def.
            skillLocator.primary = Utils.NewGenericSkill(characterPrefab, primarySkillDef);
        }

        /// <summary>
        /// Same pattern as PrimarySetup with key "_M2". It uses the "Weapon" state machine at Skill
        /// interrupt priority, and passes 5f where the primary passes 0f.
        /// </summary>
        internal static void SecondarySetup(GameObject characterPrefab)
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();
            string key = "_M2";

            LanguageAPI.Add(SURVIVORNAMEKEY + key, "Chain Lash");
            LanguageAPI.Add(SURVIVORNAMEKEY + key + "_DESCRIPTION", $"Whirl around, dealing <style=cIsDamage>250% damage</style>. <style=cIsUtility>The whirl effect changes based on the chained element</style>. Gain <style=cIsDamage>20 armor</style> for <style=cIsUtility>2s</style> if you have no elite aspect.");
            LanguageAPI.Add(SURVIVORNAMEKEY + key + "_KEYWORD", "<style=cKeywordName>Blazing</style><style=cSub>Release a fire tornado, dealing <style=cIsDamage>400% damage</style> per second for up to <style=cIsUtility>3s</style>.\r\n\r\n" +
                "<style=cKeywordName>Glacial</style><style=cSub><style=cIsUtility>Freeze</style> on hit. Enemies are <style=cIsHealth>instantly killed</style> if below <style=cIsHealth>40%</style> health.\r\n\r\n" +
                "<style=cKeywordName>Mending</style><style=cSub><style=cIsHealing>Heal</style> for <style=cIsHealing>10%</style> of the damage dealt and reduce the damage of enemies hit by <style=cIsDamage>50%</style>.\r\n\r\n" +
                "<style=cKeywordName>Overloading</style><style=cSub>Call down a lightning strike at a nearby enemy with the highest health for <style=cIsDamage>600% damage</style>.\r\n\r\n" +
                "<style=cKeywordName>Malachite</style><style=cSub>Leave a pit that deals <style=cIsDamage>150% damage</style> per second and applies <style=cIsHealth>healing disabled</style>.\r\n\r\n" +
                "<style=cKeywordName>Celestine</style><style=cSub>Slow enemies hit for <style=cIsUtility>50%</style> movement speed and attack speed. Gain <style=cIsUtility>5% movement speed</style> for each hit.\r\n\r\n" +
                "<style=cKeywordName>Void</style><style=cSub>Gain a bubble shield that <style=cIsUtility>blocks one hit</style> for <style=cIsUtility>4s</style>.\r\n\r\n" +
                "<style=cKeywordName>Perfected</style><style=cSub>Spawn <style=cIsDamage>3</style> bomb projectiles that fire on hit for <style=cIsDamage>200% damage</style>.\r\n\r\n" +
                "<style=cKeywordName>Gilded</style><style=cSub>Damage is increased by <style=cIsUtility>15%</style> of your <style=cIsUtility>gold</style>.\r\n\r\n" +
                "<style=cKeywordName>Twisted</style><style=cSub>Enemies hit receive additional damage for <style=cIsHealth>5%</style> of their <style=cIsHealth>health</style>.\r\n\r\n");

            // Passes only this skill's own keyword token, so the Agile keyword is not attached to
            // the secondary.
            SkillDef secondarySkillDef = Utils.NewSkillDef<SkillDef>
                (
                    typeof(Secondary),
                    "Weapon",
                    1,
                    5f,

                    true,
                    false,
                    false,
                    EntityStates.InterruptPriority.Skill,
                    true,
                    true,
                    false,
                    1,
                    1,
                    1,

                    Assets.MainAssetBundle.LoadAsset<Sprite>("secondary"),
                    SURVIVORNAMEKEY + key,
                    SURVIVORNAMEKEY + key + "_DESCRIPTION",

                    SURVIVORNAMEKEY + key + "_KEYWORD"
                );

            skillLocator.secondary = Utils.NewGenericSkill(characterPrefab, secondarySkillDef);
        }

        /// <summary>
        /// Same pattern with key "_UTIL", and no keyword token.
        /// </summary>
        internal static void UtilitySetup(GameObject characterPrefab)
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();
            string key = "_UTIL";

            LanguageAPI.Add(SURVIVORNAMEKEY + key, "Abscond");
            LanguageAPI.Add(SURVIVORNAMEKEY + key + "_DESCRIPTION", $"Dash forward a short distance. Can be recast to whip out the chains in the targeted direction for <style=cIsDamage>200% damage</style>, pulling yourself to the hit location. If an enemy is hit, perform Chain Lash on arrival, or knock them down if they're airborne.");

            // Names the "Dash" state machine. That machine exists only because CreateBodyPrefab
            // adds it as an Idle machine, so that call must come before this one.
            SkillDef utilitySkillDef = Utils.NewSkillDef<SkillDef>(
                                                                        typeof(Utility),
                                                                        "Dash",
                                                                        1,
                                                                        6f,

                                                                        true,
                                                                        false,
                                                                        false,
                                                                        EntityStates.InterruptPriority.Skill,
                                                                        false,
                                                                        true,
                                                                        false,
                                                                        1,
                                                                        1,
                                                                        1,

                                                                        Assets.MainAssetBundle.LoadAsset<Sprite>("utility"),
                                                                        SURVIVORNAMEKEY + key,
                                                                        SURVIVORNAMEKEY + key + "_DESCRIPTION"
                                                                     );

            skillLocator.utility = Utils.NewGenericSkill(characterPrefab, utilitySkillDef);
        }

        /// <summary>
        /// Same pattern with key "_SPEC", on the "Ult" state machine. It builds a
        /// HuntressTrackingSkillDef rather than a plain SkillDef.
        /// </summary>
        internal static void SpecialSetup(GameObject characterPrefab)
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();
            string key = "_SPEC";

            LanguageAPI.Add(SURVIVORNAMEKEY + key, "Hijack");
            // The duration is read from config once, at setup. If MainPlugin.chainedDuration held
            // 10, the text would read "for 10s", and later config changes do not update the
            // registered text.
            LanguageAPI.Add(SURVIVORNAMEKEY + key + "_DESCRIPTION", $"Siphon the target's <style=cIsDamage>Boss</style> ability or <style=cIsDamage>Elite</style> element for <style=cIsUtility>" + MainPlugin.chainedDuration.Value + "s</style>. <style=cIsDamage>Elite Equipment</style> grants the element permanently.");
            // The key is "_SPEC" + "KEYWORD", giving "SYLAS__SPECKEYWORD". The def below builds
            // the same concatenation, so the two match.
            LanguageAPI.Add(SURVIVORNAMEKEY + key + "KEYWORD", "<style=cKeywordName>Beetle Queen</style><style=cSub>Spawn <style=cIsUtility>2 Beetle Guards</style> that <style=cIsUtility>inherit all you items and siphoned element</style>.\r\n\r\n" +
                "<style=cKeywordName>Stone Titan</style><style=cSub>Fire a laser at the nearest enemy, dealing <style=cIsDamage>1000% damage</style> for up to <style=cIsUtility>10s</style>.\r\n\r\n" +
                "<style=cKeywordName>Wandering Vagrant</style><style=cSub>Channel for <style=cIsUtility>3s</style>, then explode for <style=cIsDamage>2000% damage</style>.\r\n\r\n" +
                "<style=cKeywordName>Clay Dunestrider</style><style=cSub>Channel for <style=cIsUtility>10s</style>, <style=cIsHealing>siphoning</style> nearby enemies, dealing <style=cIsDamage>200% damage</style>, applying <style=cIsDamage>tar</style>, and <style=cIsHealing>healing</style> you for <style=cIsHealing>50%</style> of the damage dealt.\r\n\r\n" +
                "<style=cKeywordName>Magma Worm</style><style=cSub>Release <style=cIsDamage>5</style> waves of fireballs, dealing <style=cIsDamage>12x150% damage</style>.\r\n\r\n" +
                "<style=cKeywordName>Overloading Worm</style><style=cSub>Release <style=cIsDamage>5</style> waves of lightning orbs, dealing <style=cIsDamage>8x300% damage</style>.\r\n\r\n" +
                "<style=cKeywordName>Imp Overlord</style><style=cSub>Teleport to the targeted location, and then explode for <style=cIsDamage>500% damage</style> and inflicting <style=cIsDamage>bleed</style> for <style=cIsDamage>380% damage</style>.\r\n\r\n" +
                "<style=cKeywordName>Grovetender</style><style=cSub>Fire chains toward nearby enemies, dealing <style=cIsDamage>300% damage</style> and pulling them towards you.\r\n\r\n" +
                "<style=cKeywordName>Xi Construct</style><style=cSub>For up to <style=cIsUtility>30s</style>, killing enemies spawns an <style=cIsDamage>Alpha Construct</style> with bonus <style=cIsDamage>300% damage</style> and <style=cIsHealing>300% health</style>.\r\n\r\n" +
                "<style=cKeywordName>Solus Control Unit</style><style=cSub>Spawn up to <style=cIsUtility>5 Solus Probes</style> that gain <style=cIsDamage>+100% damage</style> per <style=cIsUtility>ally on your team</style>.\r\n\r\n" +
                "<style=cKeywordName>Grandparent</style><style=cSub>Create a sun on your that inflicts <style=cIsDamage>Overheat</style> over time to all nearby entities.\r\n\r\n" +
                "<style=cKeywordName>Scavenger</style><style=cSub>Summon a <style=cIsUtility>bag</style> that spawns <style=cIsDamage>2</style> <style=cMono>common</style> items and <style=cIsDamage>1</style> <style=cIsHealing>uncommon</style> item.\r\n\r\n" +
                "<style=cKeywordName>Mithrix</style><style=cSub>Fire <style=cIsDamage>5</style> waves of rotating pillars around you for <style=cIsDamage>8x1000% damage</style>.\r\n\r\n" +
                "<style=cKeywordName>Void Devastator</style><style=cSub>Fire void missiles for <style=cIsDamage>30x150% damage</style>.\r\n\r\n" +
                "<style=cKeywordName>Voidling</style><style=cSub>Fire a massive beam that circles around you, dealing <style=cIsDamage>2500% damage</style> per second.\r\n\r\n");

            // The "Ult" state machine named here is added as an Idle machine in CreateBodyPrefab.
            SkillDef specialSkillDef = Utils.NewSkillDef<HuntressTrackingSkillDef>(
                                                                        typeof(Special),
                                                                        "Ult",
                                                                        1,
                                                                        30f,

                                                                        true,
                                                                        false,
                                                                        false,
                                                                        EntityStates.InterruptPriority.Skill,
                                                                        true,
                                                                        true,
                                                                        false,
                                                                        1,
                                                                        1,
                                                                        1,

                                                                        Assets.MainAssetBundle.LoadAsset<Sprite>("special"),
                                                                        SURVIVORNAMEKEY + key,
                                                                        SURVIVORNAMEKEY + key + "_DESCRIPTION",

                                                                        SURVIVORNAMEKEY + key + "KEYWORD"
                                                                    );
            skillLocator.special = Utils.NewGenericSkill(characterPrefab, specialSkillDef);
        }

        /// <summary>
        /// Clones baseBody, removes its model base, camera pivot and aim origin, and rebuilds the
        /// body around the bundle model before registering it. The rebuild covers crown displays,
        /// transforms, components, renderers, skins, hurtboxes, hitboxes, sounds and state
        /// machines. large picks the hull, landing sound and footstep effects. flying adds a Flight
        /// machine and clears the landing sounds. mass goes to both the motor and the rigidbody.
        /// </summary>
        internal static GameObject CreateBodyPrefab(string characterName, Color bodyColor, float mass, bool large = false, bool flying = false)
        {
            // "Insurgent" gives "Insurgent" and "INSURGENT". A name like "Big Guy" would become
            // "BigGuy" and "BIGGUY".
            string nonSpacedName = characterName.Replace(" ", "");
            string upperNonSpaced = nonSpacedName.ToUpper();

            // CreateSurvivorDef later uses this _NAME token as the survivor's display name.
            LanguageAPI.Add(SURVIVORNAMEKEY + upperNonSpaced + "_NAME", characterName);

            // The third argument true registers the clone for networking. The prefab is named
            // "InsurgentBody".
            GameObject newBodyPrefab = PrefabAPI.InstantiateClone(baseBody, nonSpacedName + "Body", true);

            // Gives the owning client authority over this body's networked object under UNet.
            newBodyPrefab.GetComponent<NetworkIdentity>().localPlayerAuthority = true;

            // Removes the cloned children that are rebuilt below under the same names.
            // Object.Destroy is deferred to the end of the frame, so during the rest of this call
            // the old and new objects with the same names exist side by side.
            UnityEngine.Object.Destroy(newBodyPrefab.transform.Find("ModelBase").gameObject);
            UnityEngine.Object.Destroy(newBodyPrefab.transform.Find("CameraPivot").gameObject);
            UnityEngine.Object.Destroy(newBodyPrefab.transform.Find("AimOrigin").gameObject);

            // The model asset is found by name ("InsurgentMdl" here). It is used as loaded, then
            // reparented under the new ModelBase.
            GameObject model = Assets.MainAssetBundle.LoadAsset<GameObject>(nonSpacedName + "Mdl");

            // AnimationEvents uses the model itself as its sound source.
            model.AddComponent<AnimationEvents>().soundCenter = model;

            // The model's ChildLocator supplies the Crown0 to Crown10 anchors for elite displays.
            ChildLocator modelChildLocator = model.GetComponent<ChildLocator>();

            // Checks anchors Crown0 through Crown10. A missing anchor comes back null, fails the
            // Unity boolean test and is skipped, so a model can carry any subset of them.
            for (int i = 0; i < 11; i++)
            {
                Transform parentCrown = modelChildLocator.FindChild("Crown" + i.ToString());

                if (parentCrown)
                {
                    GameObject crownObject = null;
                    GameObject elementalCrown = null;

                    // Each index attaches one elite type's display at hand-set local offsets.
                    // Cases 0 and 10 add mirrored pairs, where the second copy's negative X scale
                    // flips it across the anchor's local X axis.
                    switch (i)
                    {
                        case 0:
                            crownObject = Prefabs.Load<GameObject>("RoR2/Base/EliteFire/DisplayEliteHorn.prefab");
                            elementalCrown = GameObject.Instantiate(crownObject);

                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(0.065f, 0.337f, 0.102f);
                            elementalCrown.transform.localRotation = Quaternion.identity;
                            elementalCrown.transform.localScale = Vector3.one * 0.1f;

                            // Mirrored second horn: the X position goes from 0.065 to −0.065, and
                            // the X scale is −0.1.
                            elementalCrown = GameObject.Instantiate(crownObject);

                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(-0.065f, 0.337f, 0.102f);
                            elementalCrown.transform.localRotation = Quaternion.identity;
                            elementalCrown.transform.localScale = new Vector3(-0.1f, 0.1f, 0.1f);
                            break;

                        case 1:
                            crownObject = Prefabs.Load<GameObject>("RoR2/Base/EliteLightning/DisplayEliteRhinoHorn.prefab");
                            // Two copies at different heights and scales (0.3 and 0.2) rather than
                            // a mirrored pair.
                            elementalCrown = GameObject.Instantiate(crownObject);

                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(0f, 0.29f, 0.122f);
                            elementalCrown.transform.localRotation = Quaternion.Euler(317.16f, 3.73f, -3.66f);
                            elementalCrown.transform.localScale = Vector3.one * 0.3f;

                            elementalCrown = GameObject.Instantiate(crownObject);

                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(0f, 0.354f, 0.063f);
                            elementalCrown.transform.localRotation = Quaternion.Euler(317.16f, 3.78f, -5.27f);
                            elementalCrown.transform.localScale = Vector3.one * 0.2f;
                            break;

                        case 2:
                            crownObject = Prefabs.Load<GameObject>("RoR2/Base/EliteIce/DisplayEliteIceCrown.prefab");
                            elementalCrown = GameObject.Instantiate(crownObject);

                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(0f, 0.403f, 0.031f);
                            elementalCrown.transform.localRotation = Quaternion.Euler(271.56f, 0f, 0f);
                            elementalCrown.transform.localScale = Vector3.one * 0.03f;
                            break;

                        case 3:
                            crownObject = Prefabs.Load<GameObject>("RoR2/DLC1/EliteEarth/DisplayEliteMendingAntlers.prefab");
                            elementalCrown = GameObject.Instantiate(crownObject);

                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(0f, 0.331f, 0.089f);
                            elementalCrown.transform.localRotation = Quaternion.Euler(10.05f, -6.7f, 1.08f);
                            elementalCrown.transform.localScale = Vector3.one * 0.69f;

                            // DestroyImmediate removes the ItemDisplay component at once instead
                            // of at the end of the frame.
                            GameObject.DestroyImmediate(elementalCrown.GetComponent<ItemDisplay>());
                            break;

                        case 4:
                            crownObject = Prefabs.Load<GameObject>("RoR2/Base/ElitePoison/DisplayEliteUrchinCrown.prefab");
                            elementalCrown = GameObject.Instantiate(crownObject);

                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(0f, 0.305f, 0.039f);
                            elementalCrown.transform.localRotation = Quaternion.Euler(270.01f, 1.01f, 0f);
                            elementalCrown.transform.localScale = Vector3.one * 0.06f;
                            break;

                        case 5:
                            crownObject = Prefabs.Load<GameObject>("RoR2/Base/EliteHaunted/DisplayEliteStealthCrown.prefab");
                            elementalCrown = GameObject.Instantiate(crownObject);

                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(0f, 0.305f, 0.039f);
                            elementalCrown.transform.localRotation = Quaternion.Euler(270.01f, 1.011f, 0f);
                            elementalCrown.transform.localScale = Vector3.one * 0.06f;
                            break;

                        case 6:
                            crownObject = Prefabs.Load<GameObject>("RoR2/Base/EliteLunar/DisplayEliteLunar,Eye.prefab");
                            elementalCrown = GameObject.Instantiate(crownObject);

                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(0f, 0.192f, 0.257f);
                            elementalCrown.transform.localRotation = Quaternion.identity;
                            elementalCrown.transform.localScale = Vector3.one * 0.169f;
                            break;

                        case 7:
                            crownObject = Prefabs.Load<GameObject>("RoR2/DLC1/EliteVoid/DisplayAffixVoid.prefab");
                            elementalCrown = GameObject.Instantiate(crownObject);

                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(0f, 0.192f, 0.124f);
                            elementalCrown.transform.localRotation = Quaternion.Euler(89.98f, 3.2f, 0f);
                            elementalCrown.transform.localScale = Vector3.one * 0.218f;
                            break;

                        case 8:
                            crownObject = Prefabs.Load<GameObject>("RoR2/DLC2/Elites/EliteAurelionite/DisplayEliteAurelioniteEquipment.prefab");
                            elementalCrown = GameObject.Instantiate(crownObject);

                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(0f, 0.307f, 0.161f);
                            elementalCrown.transform.localRotation = Quaternion.identity;
                            elementalCrown.transform.localScale = Vector3.one * 0.399f;
                            break;

                        case 9:
                            crownObject = Prefabs.Load<GameObject>("RoR2/DLC2/Elites/EliteBead/DisplayEliteBeadSpike.prefab");
                            elementalCrown = GameObject.Instantiate(crownObject);

                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(-0.073f, 0.313f, -0.017f);
                            elementalCrown.transform.localRotation = Quaternion.Euler(30.32f, 228.28f, 347.63f);
                            elementalCrown.transform.localScale = Vector3.one * 0.018f;
                            break;

                        case 10:
                            crownObject = Prefabs.Load<GameObject>("RoR2/DLC3/Collective/DisplayEliteCollectiveHorn.prefab");
                            elementalCrown = GameObject.Instantiate(crownObject);

                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(-0.004f, -0.022f, 0.118f);
                            elementalCrown.transform.localRotation = Quaternion.Euler(349.26f, 183.95f, 1.5f);
                            elementalCrown.transform.localScale = Vector3.one * 0.3f;

                            // Mirrored copy of the first horn at the same position and rotation,
                            // with X scale −0.3.
                            elementalCrown = GameObject.Instantiate(crownObject);
                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(-0.004f, -0.022f, 0.118f);
                            elementalCrown.transform.localRotation = Quaternion.Euler(349.26f, 183.95f, 1.5f);
                            elementalCrown.transform.localScale = new Vector3(-0.3f, 0.3f, 0.3f);

                            // A third object, the ring, goes on the same anchor.
                            crownObject = Prefabs.Load<GameObject>("RoR2/DLC3/Collective/DisplayEliteCollectiveRing.prefab");
                            elementalCrown = GameObject.Instantiate(crownObject);

                            elementalCrown.transform.parent = parentCrown;
                            elementalCrown.transform.localPosition = new Vector3(0.106f, 0.173f, 0.677f);
                            elementalCrown.transform.localRotation = Quaternion.Euler(349.26f, 183.95f, 1.5f);
                            elementalCrown.transform.localScale = Vector3.one * 0.3f;

                            elementalCrown.GetComponentsInChildren<Renderer>().ForEachTry(x => x.gameObject.SetActive(true));
                            break;

                        default:
                            break;
                    }
                }
            }

            // The new ModelBase sits 0.94 below the body root. AimOrigin sits 1.4 above ModelBase,
            // so it ends up 0.46 above the root.
            GameObject modelBase = new GameObject("ModelBase");

            modelBase.transform.parent = newBodyPrefab.transform;
            modelBase.transform.localPosition = new Vector3(0, -0.94f, 0);
            modelBase.transform.localRotation = Quaternion.identity;
            modelBase.transform.localScale = Vector3.one;

            GameObject aimOrigin = new GameObject("AimOrigin");

            aimOrigin.transform.parent = modelBase.transform;
            aimOrigin.transform.localPosition = new Vector3(0, 1.4f, 0);
            aimOrigin.transform.localRotation = Quaternion.identity;
            aimOrigin.transform.localScale = Vector3.one;

            // The model sits at ModelBase's origin with identity rotation. Its scale is left as
            // loaded.
            Transform modelTransform = model.transform;

            modelTransform.parent = modelBase.transform;
            modelTransform.localPosition = Vector3.zero;
            modelTransform.localRotation = Quaternion.identity;

            // CharacterDirection turns ModelBase, not the body root, with turnSpeed 720, and
            // drives the model's first Animator.
            CharacterDirection characterDirection = newBodyPrefab.GetComponent<CharacterDirection>();
            characterDirection.targetTransform = modelBase.transform;
            characterDirection.modelAnimator = model.GetComponentInChildren<Animator>();
            characterDirection.turnSpeed = 720f;

            // Component.name renames the GameObject, so the body object is named "InsurgentBody".
            // CreateSurvivorDef relies on that name to rebuild the token names.
            CharacterBody bodyComponent = newBodyPrefab.GetComponent<CharacterBody>();
            bodyComponent.name = nonSpacedName + "Body";
            bodyComponent.baseNameToken = SURVIVORNAMEKEY + upperNonSpaced + "_NAME";
            bodyComponent.subtitleNameToken = SURVIVORNAMEKEY + upperNonSpaced + "_SUBTITLE";
            // A plain assignment rather than a bitwise OR, so the flags inherited from the clone
            // are replaced by ImmuneToExecutes alone.
            bodyComponent.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;
            bodyComponent.aimOriginTransform = aimOrigin.transform;
            // Human hull unless large is true. CreateSurvivorPrefab passes false.
            bodyComponent.hullClassification = large ? HullClassification.Golem : HullClassification.Human;

            // A bundle sprite named after the survivor ("Insurgent") becomes the portrait. Without
            // one, the portrait is null.
            Sprite portrait = Assets.MainAssetBundle.LoadAsset<Sprite>(nonSpacedName);
            bodyComponent.portraitIcon = portrait ? portrait.texture : null;
            bodyComponent.isChampion = false;
            bodyComponent.currentVehicle = null;
            bodyComponent.skinIndex = 0;
            bodyComponent.bodyColor = bodyColor;

            HealthComponent healthComponent = newBodyPrefab.GetComponent<HealthComponent>();
            // Takes whatever baseMaxHealth holds at this point, which is the cloned body's value.
            // CreateSurvivorPrefab resets health after setting its own stats.
            healthComponent.health = bodyComponent.baseMaxHealth;
            healthComponent.shield = 0f;
            healthComponent.barrier = 0f;

            CharacterMotor characterMotor = newBodyPrefab.GetComponent<CharacterMotor>();
            characterMotor.walkSpeedPenaltyCoefficient = 1f;
            characterMotor.characterDirection = characterDirection;
            characterMotor.muteWalkMotion = false;
            // The same mass is also written to the Rigidbody below.
            characterMotor.mass = mass;
            characterMotor.airControl = 0.25f;
            characterMotor.disableAirControlUntilCollision = false;
            characterMotor.generateParametersOnAwake = true;

            InputBankTest inputBankTest = newBodyPrefab.GetComponent<InputBankTest>();
            inputBankTest.moveVector = Vector3.zero;

            // Camera parameters come from the template body. No pivot transform is assigned,
            // because the cloned CameraPivot is being destroyed.
            CameraTargetParams cameraTargetParams = newBodyPrefab.GetComponent<CameraTargetParams>();
            cameraTargetParams.cameraParams = baseBody.GetComponent<CameraTargetParams>().cameraParams;
            cameraTargetParams.cameraPivotTransform = null;
            cameraTargetParams.recoil = Vector2.zero;
            cameraTargetParams.dontRaycastToPivot = false;

            // Points the locator at the bundle model and the new ModelBase in place of the
            // destroyed originals.
            ModelLocator modelLocator = newBodyPrefab.GetComponent<ModelLocator>();
            modelLocator.modelTransform = modelTransform;
            modelLocator.modelBaseTransform = modelBase.transform;
            modelLocator.dontReleaseModelOnDeath = false;
            modelLocator.autoUpdateModelTransform = true;
            modelLocator.dontDetatchFromParent = false;
            modelLocator.noCorpse = false;
            modelLocator.normalizeToFloor = false;
            modelLocator.preserveModel = false;



            // Builds renderer infos from every skinned mesh under the model. Inactive meshes are
            // included because GetComponentsInChildren is called with true.
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            var skinnedMeshRenderers = model.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            var rendererInfos = new List<CharacterModel.RendererInfo>();

            // The name tests are case-sensitive. A mesh named "baseBody" gets a renderer info and
            // stays active. "skin01Body" gets a renderer info but is hidden. "baseFX" stays active
            // but is left out of baseRendererInfos.
            for (int i = 0; i < skinnedMeshRenderers.Length; i++)
            {
                var skinnedMeshRenderer = skinnedMeshRenderers[i];
                var meshName = skinnedMeshRenderer.name;
                if (!meshName.Contains("FX"))
                {
                    // Replaces the material with a default survivor material built from the mesh's
                    // current main texture. The renderer info records this new material as its
                    // default.
                    skinnedMeshRenderer.material = Prefabs.InstantiateDefaultSurvivorMaterial(skinnedMeshRenderer.material.mainTexture);
                    rendererInfos.Add(new CharacterModel.RendererInfo
                    {
                        renderer = skinnedMeshRenderer,
                        defaultMaterial = skinnedMeshRenderer.material,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false
                    });
                }
                if (!meshName.Contains("base"))
                {
                    skinnedMeshRenderer.gameObject.SetActive(false);
                }
            }
            var baseRendererInfos = rendererInfos.ToArray();

            characterModel.body = bodyComponent;
            characterModel.baseRendererInfos = baseRendererInfos;
            characterModel.autoPopulateLightInfos = true;
            characterModel.temporaryOverlays = new List<TemporaryOverlayInstance>();
            // Takes the first mesh found, so the model must contain at least one
            // SkinnedMeshRenderer or this index throws.
            characterModel.mainSkinnedMeshRenderer = skinnedMeshRenderers[0];

            // Skin tokens are built without the SYLAS_ prefix, for example
            // "INSURGENTBODY_MASTERY_NAME". Each one is used by a CreateNewSkinDefInfo call below.
            LanguageAPI.Add(upperNonSpaced + "BODY_DEFAULT_SKIN_NAME", "Default");
            LanguageAPI.Add(upperNonSpaced + "BODY_MASTERY_NAME", "Mastery");
            LanguageAPI.Add(upperNonSpaced + "BODY_SKIN00_NAME", "Original");
            LanguageAPI.Add(upperNonSpaced + "BODY_SKIN01_NAME", "Lunar Wraith");
            LanguageAPI.Add(upperNonSpaced + "BODY_SKIN08_NAME", "Freljord");
            LanguageAPI.Add(upperNonSpaced + "BODY_SKIN13_NAME", "PROJECT");
            LanguageAPI.Add(upperNonSpaced + "BODY_SKIN14_NAME", "Prestige PROJECT");
            LanguageAPI.Add(upperNonSpaced + "BODY_SKIN24_NAME", "Battle Wolf");
            LanguageAPI.Add(upperNonSpaced + "BODY_SKIN34_NAME", "Ashen Slayer");
            LanguageAPI.Add(upperNonSpaced + "BODY_SKIN36_NAME", "Winterblessed");
            LanguageAPI.Add(upperNonSpaced + "BODY_SKIN46_NAME", "Dark Star");
            LanguageAPI.Add(upperNonSpaced + "BODY_SKIN53_NAME", "Prestige T1");

            ModelSkinController skinController = model.AddComponent<ModelSkinController>();
            // Array order is skin-index order, and skinIndex was set to 0 above. Default comes
            // first and mastery second, which the resize below relies on. The default skin's
            // "base" argument is the same substring that keeps meshes active above. Only the
            // mastery skin is tied to an achievement unlock.
            skinController.skins = new SkinDef[]
            {
                R2API.Skins.CreateNewSkinDef(
                    Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, model, upperNonSpaced + "BODY_DEFAULT_SKIN_NAME", "base", baseRendererInfos)), 
                R2API.Skins.CreateNewSkinDef(
                    Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, model, upperNonSpaced + "BODY_MASTERY_NAME", "mastery", baseRendererInfos, Achievements.masteryUnlock)), 
                R2API.Skins.CreateNewSkinDef(
                    Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, model, upperNonSpaced + "BODY_SKIN00_NAME", "original", baseRendererInfos)),
                R2API.Skins.CreateNewSkinDef(
                    Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, model, upperNonSpaced + "BODY_SKIN01_NAME", "skin01", baseRendererInfos)),
                R2API.Skins.CreateNewSkinDef(
                    Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, model, upperNonSpaced + "BODY_SKIN08_NAME", "skin08", baseRendererInfos)),
                R2API.Skins.CreateNewSkinDef(
                    Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, model, upperNonSpaced + "BODY_SKIN13_NAME", "skin13", baseRendererInfos)),
                R2API.Skins.CreateNewSkinDef(
                    Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, model, upperNonSpaced + "BODY_SKIN14_NAME", "skin14", baseRendererInfos)),
                R2API.Skins.CreateNewSkinDef(
                    Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, model, upperNonSpaced + "BODY_SKIN24_NAME", "skin24", baseRendererInfos)),
                R2API.Skins.CreateNewSkinDef(
                    Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, model, upperNonSpaced + "BODY_SKIN34_NAME", "skin34", baseRendererInfos)),
                R2API.Skins.CreateNewSkinDef(
                    Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, model, upperNonSpaced + "BODY_SKIN36_NAME", "skin36", baseRendererInfos)),
                R2API.Skins.CreateNewSkinDef(
                    Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, model, upperNonSpaced + "BODY_SKIN46_NAME", "skin46", baseRendererInfos)),
                R2API.Skins.CreateNewSkinDef(
                    Utils.CreateNewSkinDefInfo(skinnedMeshRenderers, model, upperNonSpaced + "BODY_SKIN53_NAME", "skin53", baseRendererInfos))
            };

            // With enableLeague off, Array.Resize keeps only the first two entries, default and
            // mastery. The other ten SkinDefs are still created above.
            if (!MainPlugin.enableLeague.Value)
            {
                Array.Resize(ref skinController.skins, 2);
            }

            // Without includeInactive, GetComponentsInChildren finds only colliders on active
            // objects, and each one found becomes a hurtbox.
            Collider[] colliders = model.GetComponentsInChildren<Collider>();

            HurtBoxGroup hurtboxGroup = model.AddComponent<HurtBoxGroup>();
            List<HurtBox> hurtboxesList = new List<HurtBox>();

            // Each hurtbox goes on the precise entity layer and is tied to this body's
            // HealthComponent and group. It is marked as a bullseye with index 0. mainHurtBox is
            // overwritten on every pass, so it ends up as the last collider's hurtbox. With no
            // colliders, the group gets an empty array and mainHurtBox stays null.
            foreach (Collider col in colliders)
            {
                HurtBox hurtbox = col.gameObject.AddComponent<HurtBox>();
                hurtbox.gameObject.layer = LayerIndex.entityPrecise.intVal;
                hurtbox.healthComponent = healthComponent;
                hurtbox.isBullseye = true;
                hurtbox.damageModifier = HurtBox.DamageModifier.Normal;
                hurtbox.hurtBoxGroup = hurtboxGroup;
                hurtbox.indexInGroup = 0;

                hurtboxGroup.mainHurtBox = hurtbox;
                hurtboxGroup.bullseyeCount = 1;
                hurtboxesList.Add(hurtbox);
            }

            hurtboxGroup.hurtBoxes = hurtboxesList.ToArray();

            // Creates hitboxes named Slash, BigSlash and Spin under the model, each from two
            // vectors. The second vector has a forward part of 3 and 4 for the slashes and 0 for
            // Spin.
            Utils.CreateHitbox("Slash", model.transform, new Vector3(4.5f, 5, 7f), new Vector3(0, 1, 3));

            Utils.CreateHitbox("BigSlash", model.transform, new Vector3(5, 6, 9), new Vector3(0, 1, 4));

            Utils.CreateHitbox("Spin", model.transform, new Vector3(12, 12, 14), new Vector3(0, 1, 0));

            // Links the kinematic motor to the CharacterMotor configured above and marks it as a
            // player character.
            KinematicCharacterController.KinematicCharacterMotor kinematicCharacterMotor = newBodyPrefab.GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
            kinematicCharacterMotor.CharacterController = characterMotor;
            kinematicCharacterMotor.playerCharacter = true;

            Interactor interactor = newBodyPrefab.GetComponent<Interactor>();
            interactor.maxInteractionDistance = 3f;

            InteractionDriver interactionDriver = newBodyPrefab.GetComponent<InteractionDriver>();
            interactionDriver.highlightInteractor = true;

            // Empty strings clear the bark, open and alive-loop sounds inherited from the clone.
            SfxLocator sfxLocator = newBodyPrefab.GetComponent<SfxLocator>();
            sfxLocator.deathSound = "Play_ui_player_death";
            sfxLocator.barkSound = "";
            sfxLocator.openSound = "";
            sfxLocator.landingSound = large ? "Play_gravekeeper_land" : "Play_char_land";
            sfxLocator.fallDamageSound = "Play_char_land_fall_damage";
            sfxLocator.aliveLoopStart = "";
            sfxLocator.aliveLoopStop = "";

            // Uses the same mass as the CharacterMotor.
            newBodyPrefab.GetComponent<Rigidbody>().mass = mass;

            // The footstep sound and the size of the dust prefab both follow large.
            FootstepHandler footstepHandler = model.AddComponent<FootstepHandler>();
            footstepHandler.baseFootstepString = large ? "Play_beetle_queen_step" : "Play_player_footstep";
            footstepHandler.sprintFootstepOverrideString = "";
            footstepHandler.enableFootstepDust = true;
            footstepHandler.footstepDustPrefab = Prefabs.Load<GameObject>(large ? "RoR2/Base/Common/VFX/GenericHugeFootstepDust.prefab" : "RoR2/Base/Common/VFX/GenericFootstepDust.prefab");

            // DestroyImmediate rather than Destroy, so the inherited skills are gone before the
            // Setup methods add new GenericSkills in the same frame.
            foreach (GenericSkill genericSkill in newBodyPrefab.GetComponentsInChildren<GenericSkill>())
            {
                GameObject.DestroyImmediate(genericSkill);
            }

            // Flying bodies get a Flight machine that starts in GrantFlight, and lose the landing
            // and fall-damage sounds set above.
            if (flying)
            {
                Utils.NewStateMachine<EntityStates.FlyingVermin.Mode.GrantFlight>(newBodyPrefab, "Flight");
                sfxLocator.landingSound = "";
                sfxLocator.fallDamageSound = "";
            }

            // Idle state machines named "Ult" and "Dash". The special and utility SkillDefs target
            // them, so those skills run on machines separate from "Weapon".
            Utils.NewStateMachine<EntityStates.Idle>(newBodyPrefab, "Ult");
            Utils.NewStateMachine<EntityStates.Idle>(newBodyPrefab, "Dash");

            // GetComponent returns the first EntityStateMachine on the body, which is inherited
            // from the clone. Its main state becomes CharacterMain.
            EntityStateMachine entityStateMachine = bodyComponent.GetComponent<EntityStateMachine>();
            entityStateMachine.mainStateType = new EntityStates.SerializableEntityStateType(typeof(CharacterMain));

            CharacterDeathBehavior characterDeathBehavior = newBodyPrefab.GetComponent<CharacterDeathBehavior>();
            // Death runs on that same first machine, using the game's generic death state.
            characterDeathBehavior.deathStateMachine = newBodyPrefab.GetComponent<EntityStateMachine>();
            characterDeathBehavior.deathState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.GenericCharacterDeath));

            // Must run after the Ult, Dash and optional Flight machines are added, so that every
            // machine is listed for networking.
            NetworkStateMachine networkStateMachine = bodyComponent.GetComponent<NetworkStateMachine>();
            networkStateMachine.stateMachines = bodyComponent.GetComponents<EntityStateMachine>();

            // Registered only after every component change above has been made.
            ContentAddition.AddBody(newBodyPrefab);

            return newBodyPrefab;
        }
    }
}
