/*
 * Loads the game assets the Insurgent uses into static fields, clones some of them into renamed
 * and registered copies, and creates its buffs and modded damage types. Init fills every field in
 * one pass. Load sends a path starting with "RoR2/" to Addressables and any other path to
 * LegacyResourcesAPI. The Effect, Projectile and NewBuff helpers create or clone an asset and
 * register it with ContentAddition in the same call. Other code reads these fields, so they stay
 * null until Init has run.
 */
using R2API;
using RoR2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Sylas
{
    internal class Prefabs
    {
        /// <summary>
        /// Fields assigned straight from Load hold the game's own shared assets, so editing one
        /// changes it for the game too; only the Effect, Projectile and InstantiateClone results
        /// are separate copies.
        /// </summary>
        internal static GameObject indicator;
        internal static GameObject primaryHit;
        internal static GameObject secondaryHit;
        internal static GameObject swingEffect;
        internal static GameObject slamEffect;
        internal static GameObject slamEffectSkin;
        internal static GameObject healExplosion;
        internal static GameObject hauntWard;
        internal static GameObject lunarProjectileDotZone;
        internal static GameObject malachiteProjectileDotZone;
        internal static GameObject lunarMuzzleEffect;
        internal static GameObject chainedOrbEffect;
        internal static GameObject chainHookEffect;
        internal static GameObject dashHookProjectile;
        internal static GameObject magmaOrbProjectile;
        internal static GameObject magmaExplosion;
        internal static GameObject overloadingOrbProjectile;
        internal static GameObject overloadingExplosion;
        internal static GameObject titanLaser;
        internal static GameObject grandparentSun;
        internal static GameObject dunestriderTetherVFX;
        internal static GameObject scavBackpack;

        /// <summary>
        /// These come from the mod's own bundle through Assets.Load, by asset name rather than by
        /// path.
        /// </summary>
        internal static Material chainFXMat1;
        internal static Material chainFXMat2;
        internal static Material chainFXMat1Mastery;
        internal static Material chainFXMat2Mastery;
        internal static Material chainHookMat0;
        internal static Material chainHookMat1;

        internal static Sprite utility2;
        /// <summary>
        /// Filled in Init in the order of its path list.
        /// </summary>
        internal static List<Sprite> bossIcons;

        /// <summary>
        /// Created by NewBuff in Init; fireballCount is the only one that can stack.
        /// </summary>
        internal static BuffDef fireballCount;
        internal static BuffDef armorBuff30;
        internal static BuffDef armorBuff40;
        internal static BuffDef reflectBuff;
        internal static BuffDef spawnConstructs;
        internal static BuffDef allyBoostDamage100;

        /// <summary>
        /// Reserved at the end of Init; each ReserveDamageType call gives a new, distinct type.
        /// </summary>
        internal static DamageAPI.ModdedDamageType overloadingDMG;
        internal static DamageAPI.ModdedDamageType mendingDMG;
        internal static DamageAPI.ModdedDamageType voidDMG;

        internal static T Load<T>(string path) where T : Object
        {
            // WaitForCompletion blocks until the asset has loaded, so every call returns the asset
            // itself rather than a handle. For example, "RoR2/Base/Merc/MercSwordSlash.prefab"
            // goes to Addressables, while "texBuffFoo" would go to LegacyResourcesAPI.
            return path.StartsWith("RoR2/") ? Addressables.LoadAssetAsync<T>(path).WaitForCompletion() : LegacyResourcesAPI.Load<T>(path);
        }

        internal static void Init()
        {
            indicator = Load<GameObject>("RoR2/Base/Huntress/HuntressTrackingIndicator.prefab");
            primaryHit = Load<GameObject>("RoR2/Base/Merc/OmniImpactVFXSlashMerc.prefab");
            secondaryHit = Load<GameObject>("RoR2/Base/Merc/MercExposeConsumeEffect.prefab");
            swingEffect = Load<GameObject>("RoR2/Base/Merc/MercSwordSlash.prefab");
            // Two separate clones of the same slam prefab under different names, so the skin
            // version can be changed without touching the default one.
            slamEffect = Effect("RoR2/Base/Parent/ParentSlamEffect.prefab", "SylasSlamEffect");
            slamEffectSkin = Effect("RoR2/Base/Parent/ParentSlamEffect.prefab", "SylasSlamEffectSkin");
            healExplosion = Load<GameObject>("RoR2/DLC1/EliteEarth/AffixEarthHealExplosion.prefab");
            hauntWard = Load<GameObject>("RoR2/Base/EliteHaunted/AffixHauntedWard.prefab");
            lunarProjectileDotZone = Projectile("RoR2/Base/LunarExploder/LunarExploderProjectileDotZone.prefab", "SylasLunarDotZone");
            malachiteProjectileDotZone = Projectile("RoR2/Base/MiniMushroom/SporeGrenadeProjectileDotZone.prefab", "SylasMalachiteDotZone");
            lunarMuzzleEffect = Load<GameObject>("RoR2/Base/Brother/MuzzleflashLunarShard.prefab");
            magmaOrbProjectile = Load<GameObject>("RoR2/Base/MagmaWorm/MagmaOrbProjectile.prefab");
            magmaExplosion = Load<GameObject>("RoR2/Base/MagmaWorm/MagmaWormImpactExplosion.prefab");
            overloadingOrbProjectile = Load<GameObject>("RoR2/Base/ElectricWorm/ElectricOrbProjectile.prefab");
            overloadingExplosion = Load<GameObject>("RoR2/Base/ElectricWorm/ElectricWormImpactExplosion.prefab");
            titanLaser = Load<GameObject>("RoR2/Base/Titan/LaserTitanBoss.prefab");
            dunestriderTetherVFX = Load<GameObject>("RoR2/Base/ClayBoss/TarTetherVFX.prefab");

            chainFXMat1 = Assets.Load<Material>("matChainFX1");
            chainFXMat2 = Assets.Load<Material>("matChainFX2");
            chainFXMat1Mastery = Assets.Load<Material>("matChainFX1Mastery");
            chainFXMat2Mastery = Assets.Load<Material>("matChainFX2Mastery");
            chainHookMat0 = Assets.Load<Material>("matChainHook0");
            chainHookMat1 = Assets.Load<Material>("matChainHook1");
            utility2 = Assets.Load<Sprite>("utility2");

            chainHookEffect = Effect("RoR2/Base/Captain/TracerCaptainDefenseMatrix.prefab", "SylasChainHookEffect");

            chainedOrbEffect = Effect("RoR2/Base/Common/VFX/ItemTakenOrbEffect.prefab", "SylasChainedOrbEffect");
            // The component is added after registration, but to the same object, so the registered
            // effect carries OrbEffectTracker.
            chainedOrbEffect.AddComponent<OrbEffectTracker>();

            // Cloned with network registration (the third argument is true) but not passed to
            // ContentAddition, unlike the clones made by the Projectile helper.
            grandparentSun = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Grandparent/GrandParentSun.prefab"), "SylasSun", true);
            grandparentSun.AddComponent<SunRepos>();

            dashHookProjectile = Projectile("RoR2/Base/Gravekeeper/GravekeeperHookProjectileSimple.prefab", "SylasHookProjectile");
            // The hook projectile gets two child objects, each with a LineRenderer and a
            // LineBetweenTransforms, stored on the HookBehaviour as line0 and line1.
            HookBehaviour hook = dashHookProjectile.AddComponent<HookBehaviour>();
            hook.line0 = NewLine("Line0", dashHookProjectile.transform);
            hook.line1 = NewLine("Line1", dashHookProjectile.transform);

            scavBackpack = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Scav/ScavBackpack.prefab"), "SylasBackpack", true);
            ChestBehavior chest = scavBackpack.GetComponent<ChestBehavior>();
            // Opening this backpack clone runs BackpackOpen, and its drops come from the
            // backpack's own transform.
            chest.openState = new EntityStates.SerializableEntityStateType(typeof(BackpackOpen));
            chest.dropTransform = scavBackpack.transform;

            // Each short path gets "RoR2/" prepended and ".png" appended, so Load always routes it
            // through Addressables; the list keeps this order.
            bossIcons = new string[]
            {
                "Base/Beetle/texBeetleQueenIcon", "Base/Titan/texTitanIcon", "Base/Vagrant/texVagrantIcon", "Base/ClayBoss/texClayBossIcon",
                "Base/MagmaWorm/texMagmaWormIcon", "Base/ElectricWorm/texElectricWormIcon", "Base/ImpBoss/texImpBossIcon", "Base/Gravekeeper/texGravekeeperIcon",
                "DLC1/MajorAndMinorConstruct/texMegaConstructIcon", "Base/RoboBallBoss/texRoboBallBossIcon", "Base/Grandparent/texGrandparentIcon", "Base/Scav/texScavIcon",
                "Base/Brother/texBrotherIcon", "DLC1/VoidMegaCrab/texVoidMegaCrabIcon", "DLC1/VoidRaidCrab/texVoidRaidCrabIcon"
            }.Select(x => Load<Sprite>("RoR2/" + x + ".png")).ToList();

            // Only fireballCount stacks; the other buffs are either present or absent.
            fireballCount = NewBuff("SylasFireballCount", "RoR2/Base/LunarSkillReplacements/texBuffLunarSecondaryIcon.tif", new Color32(57, 57, 211, 255), true);
            armorBuff30 = NewBuff("SylasArmor30", "RoR2/DLC2/Elites/EliteAurelionite/texBuffEliteAurelioniteIcon.tif", new Color32(250, 153, 49, 255), false);
            armorBuff40 = NewBuff("SylasArmor40", "RoR2/Base/Common/texBuffGenericShield.tif", new Color32(245, 181, 37, 255), false);
            reflectBuff = NewBuff("SylasReflect", "RoR2/DLC2/Elites/EliteBead/texBuffEliteBeadIcon.tif", new Color32(30, 83, 183, 255), false);
            spawnConstructs = NewBuff("SylasSpawnConstructs", "RoR2/DLC1/MajorAndMinorConstruct/texBuffMinorConstructIcon.tif", new Color32(255, 255, 255, 255), false);
            allyBoostDamage100 = NewBuff("SylasAllyBoostDamage", "RoR2/Base/Common/texBuffGenericShield.tif", new Color32(255, 55, 55, 255), false);

            overloadingDMG = DamageAPI.ReserveDamageType();
            mendingDMG = DamageAPI.ReserveDamageType();
            voidDMG = DamageAPI.ReserveDamageType();
        }

        /// <summary>
        /// Every call makes a new copy of Commando's material with the given texture, so textures
        /// set on different copies don't overwrite each other or the game's material.
        /// </summary>
        internal static Material InstantiateDefaultSurvivorMaterial(Texture tex)
        {
            Material mat = Object.Instantiate(Load<Material>("RoR2/Base/Commando/matCommandoDualies.mat"));
            mat.mainTexture = tex;
            return mat;
        }

        private static GameObject Effect(string path, string name)
        {
            // Cloned without network registration and added to content as an effect.
            GameObject effect = PrefabAPI.InstantiateClone(Load<GameObject>(path), name, false);
            ContentAddition.AddEffect(effect);
            return effect;
        }

        private static GameObject Projectile(string path, string name)
        {
            // Cloned with network registration and added to content as a projectile.
            GameObject projectile = PrefabAPI.InstantiateClone(Load<GameObject>(path), name, true);
            ContentAddition.AddProjectile(projectile);
            return projectile;
        }

        private static LineBetweenTransforms NewLine(string name, Transform parent)
        {
            GameObject line = new GameObject(name);
            // Parented to the projectile, so the line object is part of the prefab and is copied
            // along with it.
            line.transform.parent = parent;
            line.AddComponent<LineRenderer>();
            return line.AddComponent<LineBetweenTransforms>();
        }

        private static BuffDef NewBuff(string name, string iconPath, Color color, bool canStack)
        {
            // A fresh BuffDef is registered through ContentAddition as soon as it is created,
            // before it is returned.
            BuffDef buff = ScriptableObject.CreateInstance<BuffDef>();
            buff.name = name;
            buff.iconSprite = Load<Sprite>(iconPath);
            buff.buffColor = color;
            buff.canStack = canStack;
            ContentAddition.AddBuffDef(buff);
            return buff;
        }
    }
}
