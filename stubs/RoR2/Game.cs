// Stand-in for Risk of Rain 2's game: content and catalogs, language, the run with its drops and ending, local users,
// unlockables and achievements, and the HUD.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Achievements;
using UnityEngine;

namespace RoR2
{
    static class Defs
    {
        internal static BuffDef Buff(string name, bool elite = false) => BuffCatalog.Register(new BuffDef { name = name, isElite = elite, iconSprite = new Sprite { name = "tex" + name } });
        internal static EquipmentDef Equipment(string name, BuffDef passive) => EquipmentCatalog.Register(new EquipmentDef { name = name, passiveBuffDef = passive });
        internal static ItemDef Item(string name, ItemTier tier = ItemTier.NoTier) => ItemCatalog.Register(new ItemDef { name = name, tier = tier });
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef AffixRed = Defs.Buff("AffixRed", true), AffixBlue = Defs.Buff("AffixBlue", true), AffixWhite = Defs.Buff("AffixWhite", true),
                AffixPoison = Defs.Buff("AffixPoison", true), AffixHaunted = Defs.Buff("AffixHaunted", true), AffixLunar = Defs.Buff("AffixLunar", true),
                Entangle = Defs.Buff("Entangle");
        }

        public static class Equipment
        {
            public static readonly EquipmentDef AffixRed = Defs.Equipment("EliteFireEquipment", Buffs.AffixRed), AffixBlue = Defs.Equipment("EliteLightningEquipment", Buffs.AffixBlue),
                AffixWhite = Defs.Equipment("EliteIceEquipment", Buffs.AffixWhite), AffixPoison = Defs.Equipment("ElitePoisonEquipment", Buffs.AffixPoison),
                AffixHaunted = Defs.Equipment("EliteHauntedEquipment", Buffs.AffixHaunted), AffixLunar = Defs.Equipment("EliteLunarEquipment", Buffs.AffixLunar);
        }

        public static class Items
        {
            public static readonly ItemDef HealthDecay = Defs.Item("HealthDecay"), BoostDamage = Defs.Item("BoostDamage"), BoostHp = Defs.Item("BoostHp"),
                Syringe = Defs.Item("Syringe", ItemTier.Tier1), Feather = Defs.Item("Feather", ItemTier.Tier2);
        }

        public static class GameEndings
        {
            public static readonly GameEndingDef MainEnding = new GameEndingDef { name = "MainEnding", isWin = true };
        }
    }

    public static class DLC1Content
    {
        public static class Buffs
        {
            public static readonly BuffDef EliteEarth = Defs.Buff("EliteEarth", true), EliteVoid = Defs.Buff("EliteVoid", true), BearVoidReady = Defs.Buff("BearVoidReady"), Fracture = Defs.Buff("Fracture");
        }

        public static class Equipment
        {
            public static readonly EquipmentDef EliteEarthEquipment = Defs.Equipment("EliteEarthEquipment", Buffs.EliteEarth), EliteVoidEquipment = Defs.Equipment("EliteVoidEquipment", Buffs.EliteVoid);
        }
    }

    public static class DLC2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef EliteAurelionite = Defs.Buff("EliteAurelionite", true), EliteBead = Defs.Buff("EliteBead", true);
        }

        public static class Equipment
        {
            public static readonly EquipmentDef EliteAurelioniteEquipment = Defs.Equipment("EliteAurelioniteEquipment", Buffs.EliteAurelionite), EliteBeadEquipment = Defs.Equipment("EliteBeadEquipment", Buffs.EliteBead);
        }
    }

    public static class DLC3Content
    {
        public static class Buffs
        {
            public static readonly BuffDef EliteCollective = Defs.Buff("EliteCollective", true);
        }

        public static class Equipment
        {
            public static readonly EquipmentDef EliteCollectiveEquipment = Defs.Equipment("EliteCollectiveEquipment", Buffs.EliteCollective);
        }
    }

    public static class JunkContent
    {
        public static class Buffs
        {
            public static readonly BuffDef IgnoreFallDamage = Defs.Buff("IgnoreFallDamage");
        }
    }

    static class ContentCatalogs
    {
        static bool loaded;

        // Every game definition is in its catalog before a catalog is read whole.
        internal static void Load()
        {
            if (loaded) return;
            loaded = true;
            foreach (Type t in new[] { typeof(RoR2Content.Equipment), typeof(RoR2Content.Items), typeof(DLC1Content.Equipment), typeof(DLC2Content.Equipment), typeof(DLC3Content.Equipment), typeof(JunkContent.Buffs) })
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
        }

        internal static List<T> Load<T>(List<T> catalog)
        {
            Load();
            return catalog;
        }
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public UnlockableDef unlockableDef;
        public string displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public Color primaryColor;
        public GameObject bodyPrefab, displayPrefab;
        public float desiredSortPosition;
    }

    public static class SurvivorCatalog
    {
        internal static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public static IEnumerable<SurvivorDef> allSurvivorDefs => survivorDefs;
    }

    public static class BodyCatalog
    {
        internal static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)bodyPrefabs.FindIndex(b => b.name == bodyName);
        public static BodyIndex FindBodyIndex(GameObject bodyObject) => FindBodyIndex(bodyObject.name.Replace("(Clone)", ""));
    }

    public static class MasterCatalog
    {
        internal static readonly List<GameObject> masterPrefabs = new List<GameObject>();
    }

    public static class EntityStateCatalog
    {
        internal static readonly List<Type> stateTypes = new List<Type>();
        public static EntityStates.EntityState InstantiateState(EntityStates.SerializableEntityStateType serializableStateType) =>
            (EntityStates.EntityState)Activator.CreateInstance(serializableStateType.stateType);
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
        public Func<string> getHowToUnlockString, getUnlockedString;
        public Sprite achievementIcon;
        public int sortScore;
        public bool hidden;
    }

    public static class UnlockableCatalog
    {
        internal static readonly List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        public static UnlockableDef GetUnlockableDef(string name) => unlockableDefs.FirstOrDefault(u => u.cachedName == name);
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static string GetString(string token) => token != null && strings.TryGetValue(token, out string s) ? s : token;
        public static string GetStringFormatted(string token, params object[] args) => string.Format(GetString(token), args);
    }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object => GameAssets.Load<T>(path);
    }

    public class Xoroshiro128Plus
    {
        readonly System.Random random;
        /// <summary>
        /// This stub draws numbers from System.Random seeded with the seed cast to int, unlike the
        /// game's Xoroshiro128Plus, which runs its own xoroshiro128+ generator, so the same seed
        /// gives different values.
        /// </summary>
        public Xoroshiro128Plus(ulong seed) { random = new System.Random((int)seed); }
        public float nextNormalizedFloat => (float)random.NextDouble();
        public float RangeFloat(float min, float max) => min + (max - min) * nextNormalizedFloat;
        public int RangeInt(int min, int max) => random.Next(min, max);
    }

    public static class RoR2Application
    {
        public static Xoroshiro128Plus rng = new Xoroshiro128Plus(0);
    }

    public enum DifficultyIndex { Invalid = -1, Normal = 1, Hard }

    public class GameEndingDef : ScriptableObject
    {
        public bool isWin;
    }

    public class RunReport
    {
        public GameEndingDef gameEnding;
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }
        public static event Action<Run, RunReport> onClientGameOverGlobal;
        public DifficultyIndex selectedDifficulty = DifficultyIndex.Normal;
        public List<PickupIndex> availableTier1DropList, availableTier2DropList;

        void Awake()
        {
            instance = this;
            ContentCatalogs.Load();
            availableTier1DropList = Drops(ItemTier.Tier1);
            availableTier2DropList = Drops(ItemTier.Tier2);
        }

        static List<PickupIndex> Drops(ItemTier tier) => ItemCatalog.itemDefs.Where(i => i.tier == tier).Select(i => new PickupIndex((int)i.itemIndex)).ToList();

        /// <summary>
        /// Here the game-over event fires at once with a bare report. The game first runs its
        /// game-over sequence on the server and only then notifies clients.
        /// </summary>
        public void BeginGameOver(GameEndingDef gameEndingDef) => onClientGameOverGlobal?.Invoke(this, new RunReport { gameEnding = gameEndingDef });
    }

    public struct PickupIndex
    {
        public int value;
        public PickupIndex(int value) { this.value = value; }
    }

    public struct UniquePickup
    {
        public PickupIndex pickupIndex;
        public UniquePickup(PickupIndex pickupIndex) { this.pickupIndex = pickupIndex; }
    }

    public class PickupDropletController : MonoBehaviour
    {
        public UniquePickup pickup;

        /// <summary>
        /// This stub ignores velocity and isVoidPickup and leaves a plain object at the position.
        /// The game spawns its droplet prefab and launches it with the given velocity.
        /// </summary>
        public static void CreatePickupDroplet(UniquePickup pickup, Vector3 position, Vector3 velocity, bool isVoidPickup)
        {
            GameObject droplet = new GameObject("PickupDroplet");
            droplet.transform.position = position;
            droplet.AddComponent<PickupDropletController>().pickup = pickup;
        }
    }

    public class UserProfile
    {
        readonly HashSet<UnlockableDef> unlocks = new HashSet<UnlockableDef>();
        public bool HasUnlockable(UnlockableDef unlockableDef) => !unlockableDef || unlocks.Contains(unlockableDef);
        public void GrantUnlockable(UnlockableDef unlockableDef) { if (unlockableDef) unlocks.Add(unlockableDef); }
    }

    public class LocalUser
    {
        public UserProfile userProfile = new UserProfile();
        public CharacterBody cachedBody;
    }

    public static class LocalUserManager
    {
        static LocalUser first;

        // The first user signs in: the achievements of every loaded assembly are installed for them.
        public static LocalUser GetFirstLocalUser()
        {
            if (first != null) return first;
            first = new LocalUser();
            foreach (Type type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()))
                if (Attribute.GetCustomAttribute(type, typeof(RegisterAchievementAttribute)) is RegisterAchievementAttribute attribute && !type.IsAbstract)
                {
                    BaseAchievement achievement = (BaseAchievement)Activator.CreateInstance(type);
                    achievement.localUser = first;
                    achievement.unlockableRewardIdentifier = attribute.unlockableRewardIdentifier;
                    achievement.OnInstall();
                }
            return first;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier, unlockableRewardIdentifier, prerequisiteAchievementIdentifier;
        public readonly uint lunarCoinReward;
        /// <summary>
        /// This stub drops serverTrackerType, while the game's attribute keeps it.
        /// </summary>
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType = null)
        {
            this.identifier = identifier;
            this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier;
            this.lunarCoinReward = lunarCoinReward;
        }
    }
}

namespace RoR2.Achievements
{
    public abstract class BaseAchievement
    {
        public LocalUser localUser;
        internal string unlockableRewardIdentifier;
        public UserProfile userProfile => localUser.userProfile;
        public virtual void OnInstall() { }
        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;
        public void Grant() => userProfile.GrantUnlockable(UnlockableCatalog.GetUnlockableDef(unlockableRewardIdentifier));
    }

    // Granted when the run is won on Monsoon with the required survivor.
    public abstract class BasePerSurvivorClearGameMonsoonAchievement : BaseAchievement
    {
        public override void OnInstall() => Run.onClientGameOverGlobal += (run, report) =>
        {
            if (report.gameEnding && report.gameEnding.isWin && run.selectedDifficulty >= DifficultyIndex.Hard
                && localUser.cachedBody && localUser.cachedBody.bodyIndex == LookUpRequiredBodyIndex()) Grant();
        };
    }
}

namespace RoR2.UI
{
    public class HGTextMeshProUGUI : TMPro.TextMeshProUGUI { }
    public class MPEventSystemProvider : MonoBehaviour { }
    public class MPEventSystemLocator : MonoBehaviour { public MPEventSystemProvider eventSystemProvider; }

    public class TooltipProvider : MonoBehaviour
    {
        public string overrideTitleText, overrideBodyText;
    }

    public class HUD : MonoBehaviour
    {
        public static event Action<HUD> onHudTargetChangedGlobal;
        CharacterMaster master;
        public CharacterMaster targetMaster
        {
            get => master;
            set
            {
                master = value;
                onHudTargetChangedGlobal?.Invoke(this);
            }
        }
        public GameObject targetBodyObject => master ? master.GetBodyObject() : null;
    }
}

namespace RoR2.Navigation
{
    public class MapNodeGroup : MonoBehaviour
    {
        public enum GraphType { Ground, Air, Rail }
    }
}

namespace RoR2.Orbs
{
    public abstract class Orb { }
}

namespace RoR2.CharacterAI
{
    public class BaseAI : MonoBehaviour { }
}

namespace RoR2.ContentManagement
{
    public class ContentPack { }
}
