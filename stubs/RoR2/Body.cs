// Stand-in for Risk of Rain 2's bodies: stats, health and damage, buffs, inventory, teams and the death and damage events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum HullClassification { Human, Golem }
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster, Lunar, Void, Count }
    public enum DamageColorIndex { Default, Magma, Void }

    [Flags]
    public enum DamageType : uint
    {
        Generic = 0, BypassArmor = 2, IgniteOnHit = 4, Freeze2s = 8, Shock5s = 16, Stun1s = 32, BleedOnHit = 64
    }

    public enum DamageSource { NoneSpecified, Primary, Secondary, Utility, Special }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;
        internal ulong modded;

        public static DamageTypeCombo Generic => new DamageTypeCombo();
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo { damageSource = DamageSource.Primary };
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo { damageSource = DamageSource.Secondary };
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo { damageSource = DamageSource.Utility };
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo { damageSource = DamageSource.Special };

        public static implicit operator DamageTypeCombo(DamageType type) => new DamageTypeCombo { damageType = type };
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b) { a.damageType |= b; return a; }
        public static DamageTypeCombo operator |(DamageType a, DamageTypeCombo b) => b | a;
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b)
        {
            a.damageType |= b.damageType;
            a.modded |= b.modded;
            if (a.damageSource == DamageSource.NoneSpecified) a.damageSource = b.damageSource;
            return a;
        }
        public bool Has(DamageType type) => (damageType & type) != 0;
    }

    public struct ProcChainMask { }

    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;
        public HurtBox inflictedHurtbox;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public float damageDealt;
        public CharacterBody attackerBody => damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
        public CharacterBody victimBody => victim ? victim.body : null;
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onCharacterDeathGlobal;
        internal static void DamageDealt(DamageReport r) => onServerDamageDealt?.Invoke(r);
        internal static void Death(DamageReport r) => onCharacterDeathGlobal?.Invoke(r);
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health = 100f;
        public float shield;
        public float barrier;
        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => health > 0f;
        public float fullHealth => body ? body.maxHealth : health;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullCombinedHealth => fullHealth + fullShield;

        public void TakeDamage(DamageInfo damageInfo)
        {
            // This stub doubles crit damage and applies armor, then barrier, shield and health in
            // that order, before raising the two events. The game's HealthComponent uses the
            // attacker's crit multiplier and also handles things such as one-shot protection and
            // invincibility.
            if (!alive) return;
            float damage = damageInfo.damage * (damageInfo.crit ? 2f : 1f);
            float armor = body && !damageInfo.damageType.Has(DamageType.BypassArmor) ? body.armor : 0f;
            damage *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            float left = damage, used = Math.Min(barrier, left);
            barrier -= used;
            left -= used;
            used = Math.Min(shield, left);
            shield -= used;
            left -= used;
            health -= left;
            DamageReport report = new DamageReport { damageInfo = damageInfo, victim = this, damageDealt = damage };
            GlobalEventManager.DamageDealt(report);
            if (alive) return;
            GlobalEventManager.Death(report);
            CharacterDeathBehavior death = GetComponent<CharacterDeathBehavior>();
            if (death && death.deathStateMachine) death.deathStateMachine.SetNextState(EntityStateCatalog.InstantiateState(death.deathState));
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive) return 0f;
            float before = health;
            health = Math.Min(fullHealth, health + amount);
            return health - before;
        }
    }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Sprite iconSprite;
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isElite;
    }

    public enum BuffIndex { None = -1 }

    public static class BuffCatalog
    {
        internal static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        public static BuffIndex[] eliteBuffIndices => ContentCatalogs.Load<BuffDef>(buffDefs).Where(b => b.isElite).Select(b => b.buffIndex).ToArray();
        public static int buffCount => buffDefs.Count;
        public static BuffDef GetBuffDef(BuffIndex index) => index >= 0 && (int)index < buffDefs.Count ? buffDefs[(int)index] : null;

        internal static BuffDef Register(BuffDef def)
        {
            def.buffIndex = (BuffIndex)buffDefs.Count;
            buffDefs.Add(def);
            return def;
        }
    }

    public enum EquipmentIndex { None = -1 }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public BuffDef passiveBuffDef;
    }

    public static class EquipmentCatalog
    {
        internal static readonly List<EquipmentDef> equipmentDefs = new List<EquipmentDef>();
        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => index >= 0 && (int)index < equipmentDefs.Count ? equipmentDefs[(int)index] : null;

        internal static EquipmentDef Register(EquipmentDef def)
        {
            def.equipmentIndex = (EquipmentIndex)equipmentDefs.Count;
            equipmentDefs.Add(def);
            return def;
        }
    }

    public enum ItemIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, NoTier }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public ItemTier tier = ItemTier.NoTier;
    }

    public static class ItemCatalog
    {
        internal static readonly List<ItemDef> itemDefs = new List<ItemDef>();

        internal static ItemDef Register(ItemDef def)
        {
            def.itemIndex = (ItemIndex)itemDefs.Count;
            itemDefs.Add(def);
            return def;
        }
    }

    public class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemIndex, int> items = new Dictionary<ItemIndex, int>();
        public EquipmentIndex currentEquipmentIndex { get; private set; } = EquipmentIndex.None;
        public event Action onInventoryChanged;

        public int GetItemCount(ItemDef itemDef) => items.TryGetValue(itemDef.itemIndex, out int n) ? n : 0;

        public void GiveItemPermanent(ItemDef itemDef, int count = 1)
        {
            items[itemDef.itemIndex] = GetItemCount(itemDef) + count;
            onInventoryChanged?.Invoke();
        }

        public void SetEquipmentIndex(EquipmentIndex newEquipmentIndex, bool isRemovingEquipment = false)
        {
            currentEquipmentIndex = newEquipmentIndex;
            onInventoryChanged?.Invoke();
        }

        public void CopyItemsFrom(Inventory other)
        {
            foreach (var pair in other.items) items[pair.Key] = pair.Value;
            onInventoryChanged?.Invoke();
        }
    }

    public struct TeamMask
    {
        public byte a;
        public bool HasTeam(TeamIndex team) => team >= 0 && (a & (1 << (int)team)) != 0;
        public void RemoveTeam(TeamIndex team) { if (team >= 0) a &= (byte)~(1 << (int)team); }
        public static TeamMask all => new TeamMask { a = (byte)((1 << (int)TeamIndex.Count) - 1) };

        public static TeamMask GetEnemyTeams(TeamIndex team)
        {
            TeamMask mask = all;
            mask.RemoveTeam(team);
            mask.RemoveTeam(TeamIndex.Neutral);
            return mask;
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        static readonly List<TeamComponent> members = new List<TeamComponent>();
        public TeamIndex teamIndex = TeamIndex.None;
        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex team) => members.Where(m => m && m.teamIndex == team).ToList().AsReadOnly();
        void OnEnable() => members.Add(this);
        void OnDisable() => members.Remove(this);
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public class CharacterBody : NetworkBehaviour
    {
        [Flags]
        public enum BodyFlags { None = 0, ImmuneToExecutes = 2, OverheatImmune = 4 }

        public class TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
            public float totalDuration;
        }

        public string baseNameToken;
        public string subtitleNameToken;
        public BodyFlags bodyFlags;
        public Transform aimOriginTransform;
        public HullClassification hullClassification;
        public Texture portraitIcon;
        public bool isChampion;
        public GameObject currentVehicle;
        public uint skinIndex;
        public Color bodyColor = Color.white;
        public float mainRootSpeed, baseMaxHealth = 100f, levelMaxHealth, baseRegen, levelRegen, baseMaxShield, levelMaxShield, baseMoveSpeed = 7f, levelMoveSpeed,
            baseAcceleration = 80f, baseJumpPower, levelJumpPower, baseDamage = 12f, levelDamage, baseAttackSpeed = 1f, levelAttackSpeed, baseCrit = 1f, levelCrit,
            baseArmor, levelArmor, sprintingSpeedMultiplier = 1.45f;
        public int baseJumpCount = 1;

        /// <summary>
        /// Fixed at 256 buff slots here; the game sizes this per-buff array from the buff catalog's
        /// count.
        /// </summary>
        readonly int[] buffs = new int[256];
        public readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        bool statsDirty = true;
        public CharacterMaster master;
        public bool isBoss;
        public bool isSprinting;
        public event Action onInventoryChanged;

        public float maxHealth { get; private set; }
        public float maxShield { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float crit { get; private set; }
        public float armor { get; private set; }

        public Inventory inventory => master ? master.inventory : null;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public HurtBox mainHurtBox => modelLocator && modelLocator.modelTransform && modelLocator.modelTransform.GetComponent<HurtBoxGroup>() is HurtBoxGroup g ? g.mainHurtBox : null;
        public Transform coreTransform => transform;
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position + Vector3.down;
        public bool isElite => buffs.Where((count, i) => count > 0 && BuffCatalog.GetBuffDef((BuffIndex)i)?.isElite == true).Any();
        /// <summary>
        /// A body with a CharacterMotor never counts as flying here, whereas the game also asks the
        /// motor whether it is in flying mode.
        /// </summary>
        public bool isFlying => !characterMotor;
        public BodyIndex bodyIndex => BodyCatalog.FindBodyIndex(gameObject);

        void FixedUpdate()
        {
            foreach (TimedBuff buff in timedBuffs.ToList())
            {
                buff.timer -= Time.fixedDeltaTime;
                if (buff.timer > 0f) continue;
                timedBuffs.Remove(buff);
                RemoveBuff(buff.buffIndex);
            }
            if (statsDirty) RecalculateStats();
        }

        /// <summary>
        /// Only base values, BoostHp, BoostDamage and the R2API damage and armor hooks count here;
        /// the level fields, regen and jump power are ignored, whereas the game scales stats with
        /// level.
        /// </summary>
        public void RecalculateStats()
        {
            statsDirty = false;
            R2API.RecalculateStatsAPI.StatHookEventArgs args = R2API.RecalculateStatsAPI.Collect(this);
            float oldMax = maxHealth;
            int boostHp = inventory ? inventory.GetItemCount(RoR2Content.Items.BoostHp) : 0;
            int boostDamage = inventory ? inventory.GetItemCount(RoR2Content.Items.BoostDamage) : 0;
            maxHealth = baseMaxHealth * (1f + 0.1f * boostHp);
            maxShield = baseMaxShield;
            damage = baseDamage * (1f + 0.1f * boostDamage + args.damageMultAdd);
            attackSpeed = baseAttackSpeed;
            moveSpeed = baseMoveSpeed * (isSprinting ? sprintingSpeedMultiplier : 1f);
            acceleration = baseAcceleration;
            crit = baseCrit;
            armor = baseArmor + args.armorAdd;
            if (healthComponent && oldMax > 0f && maxHealth > oldMax) healthComponent.health += maxHealth - oldMax;
        }

        public void AddBuff(BuffIndex buffType)
        {
            if (buffType < 0) return;
            BuffDef def = BuffCatalog.GetBuffDef(buffType);
            if (def && !def.canStack && buffs[(int)buffType] > 0) return;
            buffs[(int)buffType]++;
            statsDirty = true;
        }
        public void AddBuff(BuffDef buffDef) => AddBuff(buffDef ? buffDef.buffIndex : BuffIndex.None);

        public void RemoveBuff(BuffIndex buffType)
        {
            if (buffType < 0 || buffs[(int)buffType] == 0) return;
            buffs[(int)buffType]--;
            statsDirty = true;
        }
        public void RemoveBuff(BuffDef buffDef) => RemoveBuff(buffDef.buffIndex);

        public void AddTimedBuff(BuffIndex buffType, float duration)
        {
            if (buffType < 0) return;
            TimedBuff existing = timedBuffs.FirstOrDefault(b => b.buffIndex == buffType);
            if (existing != null && !BuffCatalog.GetBuffDef(buffType).canStack)
            {
                existing.timer = Math.Max(existing.timer, duration);
                existing.totalDuration = Math.Max(existing.totalDuration, duration);
                return;
            }
            timedBuffs.Add(new TimedBuff { buffIndex = buffType, timer = duration, totalDuration = duration });
            AddBuff(buffType);
        }
        public void AddTimedBuff(BuffDef buffDef, float duration) => AddTimedBuff(buffDef ? buffDef.buffIndex : BuffIndex.None, duration);

        public int GetBuffCount(BuffIndex buffType) => buffType >= 0 ? buffs[(int)buffType] : 0;
        public int GetBuffCount(BuffDef buffDef) => buffDef ? GetBuffCount(buffDef.buffIndex) : 0;
        public bool HasBuff(BuffIndex buffType) => GetBuffCount(buffType) > 0;
        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        // The master's inventory changed: the equipment's passive buff follows it.
        internal void OnInventoryChanged()
        {
            foreach (EquipmentDef def in ContentCatalogs.Load(EquipmentCatalog.equipmentDefs))
                if (def.passiveBuffDef && def.equipmentIndex != inventory.currentEquipmentIndex) buffs[(int)def.passiveBuffDef.buffIndex] = 0;
            EquipmentDef current = EquipmentCatalog.GetEquipmentDef(inventory.currentEquipmentIndex);
            if (current && current.passiveBuffDef && !HasBuff(current.passiveBuffDef)) AddBuff(current.passiveBuffDef);
            statsDirty = true;
            onInventoryChanged?.Invoke();
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal }
        public HealthComponent healthComponent;
        public bool isBullseye;
        public DamageModifier damageModifier;
        public HurtBoxGroup hurtBoxGroup;
        public short indexInGroup;
        public TeamIndex teamIndex => healthComponent && healthComponent.body ? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;
        internal bool active => !hurtBoxGroup || hurtBoxGroup.hurtBoxesDeactivatorCounter == 0;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
        public int hurtBoxesDeactivatorCounter;
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public EntityStates.SerializableEntityStateType deathState;
    }

    public static class TeleportHelper
    {
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition, bool forceOutOfVehicle)
        {
            body.transform.position = targetFootPosition - body.footPosition + body.transform.position;
            if (body.characterMotor) body.characterMotor.velocity = Vector3.zero;
        }
    }

    public static class DotController
    {
        public enum DotIndex { None = -1, Bleed, Fracture }
        internal static readonly List<InflictDotInfo> inflicted = new List<InflictDotInfo>();
        /// <summary>
        /// Only records the info in a list, so no damage over time ever ticks on the victim, unlike
        /// the game's DotController.
        /// </summary>
        public static void InflictDot(ref InflictDotInfo inflictDotInfo) => inflicted.Add(inflictDotInfo);
    }

    public struct InflictDotInfo
    {
        public GameObject victimObject;
        public GameObject attackerObject;
        public DotController.DotIndex dotIndex;
        public float duration;
        public float damageMultiplier;
        public float? totalDamage;
        public uint? maxStacksFromAttacker;
        public HurtBox hitHurtBox;
    }
}
