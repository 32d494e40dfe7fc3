// Stand-in for R2API: it does its real work here, on the stand-in game: language strings, prefab clones, content registration
// into the catalogs, skins, modded damage types, sound banks and stat hooks.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.strings[key] = value;
    }

    public static class PrefabAPI
    {
        // A clone that stays a prefab: nothing in it wakes until it is instantiated.
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject clone = Host.CopyTree(g);
            clone.asset = true;
            clone.name = nameToSet;
            return clone;
        }
    }

    public static class ContentAddition
    {
        public static void AddBody(GameObject bodyPrefab) => BodyCatalog.bodyPrefabs.Add(bodyPrefab);
        public static void AddMaster(GameObject masterPrefab) => MasterCatalog.masterPrefabs.Add(masterPrefab);
        public static void AddSurvivorDef(SurvivorDef survivorDef) => SurvivorCatalog.survivorDefs.Add(survivorDef);
        public static void AddUnlockableDef(UnlockableDef unlockableDef) => UnlockableCatalog.unlockableDefs.Add(unlockableDef);
        public static bool AddBuffDef(BuffDef buffDef) => BuffCatalog.Register(buffDef);
        public static bool AddEffect(GameObject effect)
        {
            EffectCatalog.effects.Add(effect);
            return true;
        }
        /// <summary>
        /// These three register nothing here and only report whether the object is non-null; R2API
        /// adds them to the mod's content.
        /// </summary>
        public static bool AddSkillDef(SkillDef skillDef) => skillDef;
        public static bool AddSkillFamily(SkillFamily skillFamily) => skillFamily;
        public static bool AddProjectile(GameObject projectile) => projectile;

        public static SerializableEntityStateType AddEntityState<T>(out bool wasAdded) where T : EntityState
        {
            wasAdded = !EntityStateCatalog.stateTypes.Contains(typeof(T));
            if (wasAdded) EntityStateCatalog.stateTypes.Add(typeof(T));
            return new SerializableEntityStateType(typeof(T));
        }
    }

    public struct SkinDefInfo
    {
        public string Name, NameToken;
        public GameObject RootObject;
        public CharacterModel.RendererInfo[] RendererInfos;
        public SkinDef.GameObjectActivation[] GameObjectActivations;
        public UnlockableDef UnlockableDef;
    }

    public static class Skins
    {
        public static SkinDef CreateNewSkinDef(SkinDefInfo skin)
        {
            SkinDef def = ScriptableObject.CreateInstance<SkinDef>();
            def.name = skin.Name;
            def.nameToken = skin.NameToken;
            def.rootObject = skin.RootObject;
            def.rendererInfos = skin.RendererInfos ?? new CharacterModel.RendererInfo[0];
            def.gameObjectActivations = skin.GameObjectActivations ?? new SkinDef.GameObjectActivation[0];
            def.unlockableDef = skin.UnlockableDef;
            return def;
        }
    }

    public static class DamageAPI
    {
        public enum ModdedDamageType { }

        static int reserved;

        public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)reserved++;

        public static void AddModdedDamageType(this BlastAttack blastAttack, ModdedDamageType type) => blastAttack.damageType.modded |= 1UL << (int)type;
        public static bool HasModdedDamageType(this DamageInfo damageInfo, ModdedDamageType type) => (damageInfo.damageType.modded & (1UL << (int)type)) != 0;
    }

    public static class SoundAPI
    {
        public static readonly List<byte[]> SoundBanks = new List<byte[]>();
    }

    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs
        {
            public float damageMultAdd, armorAdd;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        internal static StatHookEventArgs Collect(CharacterBody body)
        {
            StatHookEventArgs args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }
}

namespace R2API.Utils
{
    public static class EnumerableExtensions
    {
        public static void ForEachTry<T>(this IEnumerable<T> list, Action<T> action, IDictionary<T, Exception> exceptions = null)
        {
            foreach (T item in list)
            {
                try { action(item); }
                catch (Exception e) { exceptions?.Add(item, e); }
            }
        }
    }
}
