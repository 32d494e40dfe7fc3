// Stand-in for Risk of Rain 2's attacks and searches (OverlapAttack, BlastAttack, BulletAttack, SphereSearch, BullseyeSearch),
// the Huntress tracker, effects, and the helpers in Util. Attacks find hurt boxes through the plain physics and deal damage.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }

    static class Attacks
    {
        // A hit lands on a live hurt box of another team (or on the attacker only when the filter allows it).
        internal static bool CanHit(HurtBox hurtBox, GameObject attacker, TeamIndex team, AttackerFiltering filtering = AttackerFiltering.NeverHitSelf)
        {
            if (!hurtBox || !hurtBox.active || !hurtBox.healthComponent || !hurtBox.healthComponent.alive) return false;
            if (hurtBox.healthComponent.gameObject == attacker) return filtering == AttackerFiltering.AlwaysHit || filtering == AttackerFiltering.AlwaysHitSelf;
            return hurtBox.teamIndex != team || team == TeamIndex.None;
        }

        internal static TeamIndex TeamOf(GameObject o) => o && o.GetComponent<TeamComponent>() is TeamComponent t ? t.teamIndex : TeamIndex.None;
    }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex;
        public float damage, procCoefficient = 1f, pushAwayForce;
        public Vector3 forceVector;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        public DamageTypeCombo damageType;
        readonly List<HealthComponent> ignored = new List<HealthComponent>();

        public bool Fire()
        {
            bool hit = false;
            foreach (HitBox box in hitBoxGroup.hitBoxes.Where(b => b && b.gameObject.inScene))
                foreach (Collider c in Physics.OverlapBox(box.transform.position, box.transform.lossyScale * 0.5f, box.transform.rotation, LayerIndex.entityPrecise.mask))
                {
                    HurtBox hurtBox = c.GetComponent<HurtBox>();
                    if (!Attacks.CanHit(hurtBox, attacker, teamIndex) || ignored.Contains(hurtBox.healthComponent)) continue;
                    ignored.Add(hurtBox.healthComponent);
                    hit = true;
                    Vector3 away = (hurtBox.transform.position - box.transform.position).normalized;
                    hurtBox.healthComponent.TakeDamage(new DamageInfo
                    {
                        attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, position = c.transform.position, force = forceVector + away * pushAwayForce,
                        procCoefficient = procCoefficient, damageType = damageType, inflictedHurtbox = hurtBox
                    });
                    EffectManager.SimpleImpactEffect(hitEffectPrefab, c.transform.position, -away, true);
                }
            return hit;
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None }

        public GameObject attacker, inflictor;
        public Vector3 position, bonusForce;
        public float baseDamage, radius, baseForce, procCoefficient = 1f;
        public bool crit;
        public AttackerFiltering attackerFiltering;
        public FalloffModel falloffModel;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public TeamIndex teamIndex;
        public ProcChainMask procChainMask;
        public EffectIndex impactEffect = EffectIndex.Invalid;

        /// <summary>
        /// impactEffect is never read in this stub, whereas the game's BlastAttack plays that
        /// effect where it hits.
        /// </summary>
        public void Fire()
        {
            List<HealthComponent> hit = new List<HealthComponent>();
            foreach (Collider c in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask))
            {
                HurtBox hurtBox = c.GetComponent<HurtBox>();
                if (!Attacks.CanHit(hurtBox, attacker, teamIndex, attackerFiltering) || hit.Contains(hurtBox.healthComponent)) continue;
                hit.Add(hurtBox.healthComponent);
                Vector3 away = (hurtBox.transform.position - position).normalized;
                hurtBox.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage, crit = crit, position = hurtBox.transform.position, force = away * baseForce + bonusForce,
                    procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex, procChainMask = procChainMask, inflictedHurtbox = hurtBox
                });
            }
        }
    }

    public class BulletAttack
    {
        public enum FalloffModel { None }

        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public float maxDistance = 200f, minSpread, maxSpread, damage, force, radius, procCoefficient = 1f;
        public uint bulletCount = 1;
        public LayerMask stopperMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
        public string muzzleName;
        public bool isCrit, smartCollision, HitEffectNormal = true;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public FalloffModel falloffModel;

        // Each bullet hits every hurt box along its line until something in the stopper mask stops it.
        public void Fire()
        {
            TeamIndex team = Attacks.TeamOf(owner);
            for (uint i = 0; i < bulletCount; i++)
            {
                List<HealthComponent> hit = new List<HealthComponent>();
                foreach (RaycastHit h in Physics.SphereCastAll(new Ray(origin, aimVector), radius, maxDistance, LayerIndex.entityPrecise.mask | stopperMask))
                {
                    HurtBox hurtBox = h.collider.GetComponent<HurtBox>();
                    if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.gameObject == owner) continue;
                    if (Attacks.CanHit(hurtBox, owner, team) && !hit.Contains(hurtBox.healthComponent))
                    {
                        hit.Add(hurtBox.healthComponent);
                        hurtBox.healthComponent.TakeDamage(new DamageInfo
                        {
                            attacker = owner, inflictor = weapon, damage = damage, crit = isCrit, position = h.point, force = aimVector.normalized * force,
                            procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex, inflictedHurtbox = hurtBox
                        });
                        EffectManager.SimpleImpactEffect(hitEffectPrefab, h.point, h.normal, true);
                    }
                    if ((stopperMask & (1 << h.collider.gameObject.layer)) != 0) break;
                }
            }
        }
    }

    public class SphereSearch
    {
        public struct Candidate
        {
            public Collider collider;
            public HurtBox hurtBox;
            public Vector3 position;
            public float distanceSqr;
        }

        public class SearchData
        {
            internal Candidate[] candidates = new Candidate[0];
            public int[] candidatesMapping = new int[0];
            public int candidatesCount => candidatesMapping.Length;
            public ref Candidate GetCandidate(int i) => ref candidates[candidatesMapping[i]];

            public void RemoveCandidate(int i) => Set(Current.Where((_, j) => j != i));

            internal void Set(IEnumerable<Candidate> list)
            {
                candidates = list.ToArray();
                candidatesMapping = Enumerable.Range(0, candidates.Length).ToArray();
            }

            internal IEnumerable<Candidate> Current => candidatesMapping.Select(i => candidates[i]).ToList();
        }

        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;
        public SearchData searchData = new SearchData();

        public SphereSearch RefreshCandidates()
        {
            searchData.Set(Physics.OverlapSphere(origin, radius, mask, queryTriggerInteraction)
                .Select(c => new Candidate { collider = c, hurtBox = c.GetComponent<HurtBox>(), position = c.transform.position, distanceSqr = (c.transform.position - origin).sqrMagnitude })
                .Where(c => c.hurtBox && c.hurtBox.active && c.hurtBox.healthComponent));
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            searchData.Set(searchData.Current.Where(c => teamMask.HasTeam(c.hurtBox.teamIndex)));
            return this;
        }

        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            searchData.Set(searchData.Current.GroupBy(c => c.hurtBox.healthComponent).Select(g => g.First()));
            return this;
        }

        public SphereSearch OrderCandidatesByDistance()
        {
            searchData.Set(searchData.Current.OrderBy(c => c.distanceSqr));
            return this;
        }

        public HurtBox[] GetHurtBoxes() => searchData.Current.Select(c => c.hurtBox).ToArray();
        public void GetHurtBoxes(List<HurtBox> dest) => dest.AddRange(GetHurtBoxes());
        public void ClearCandidates() => searchData.Set(new Candidate[0]);
    }

    public class BullseyeSearch
    {
        public enum SortMode { None, Distance }

        public struct CandidateInfo
        {
            public HurtBox hurtBox;
            public Vector3 position;
            public float dot;
            public float distanceSqr;
        }

        public List<CandidateInfo> candidatesEnumerable = new List<CandidateInfo>();
        public Vector3 searchOrigin, searchDirection;
        public float maxDistanceFilter = float.MaxValue, maxAngleFilter = 180f;
        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true;
        public SortMode sortMode = SortMode.Distance;

        public void RefreshCandidates()
        {
            float minDot = Mathf.Cos(maxAngleFilter * Mathf.Deg2Rad);
            IEnumerable<CandidateInfo> found = Host.live.OfType<HurtBox>().Where(h => h && h.isBullseye && h.active && h.gameObject.inScene && teamMaskFilter.HasTeam(h.teamIndex))
                .Select(h => new CandidateInfo { hurtBox = h, position = h.transform.position, distanceSqr = (h.transform.position - searchOrigin).sqrMagnitude, dot = Vector3.Dot(searchDirection.normalized, (h.transform.position - searchOrigin).normalized) })
                .Where(c => c.distanceSqr <= maxDistanceFilter * maxDistanceFilter && (maxAngleFilter >= 180f || c.dot >= minDot));
            if (sortMode == SortMode.Distance) found = found.OrderBy(c => c.distanceSqr);
            candidatesEnumerable = found.ToList();
        }

        public IEnumerable<HurtBox> GetResults() => candidatesEnumerable
            .Where(c => !filterByLoS || !Physics.Raycast(new Ray(searchOrigin, c.position - searchOrigin), out _, Mathf.Sqrt(c.distanceSqr), LayerIndex.world.mask))
            .Select(c => c.hurtBox).ToList();
    }

    // Targets the nearest boss or elite in front of the body, every tenth of a second.
    public class HuntressTracker : MonoBehaviour
    {
        public float maxTrackingDistance = 60f;
        public float maxTrackingAngle = 30f;
        [NonSerialized] public HurtBox trackingTarget;
        [NonSerialized] public CharacterBody characterBody;
        [NonSerialized] public InputBankTest inputBank;
        [NonSerialized] public float trackerUpdateStopwatch;
        [NonSerialized] public Indicator indicator;
        public readonly BullseyeSearch search = new BullseyeSearch();

        protected void Awake() => indicator = new Indicator(gameObject, LegacyResourcesAPI.Load<GameObject>("Prefabs/HuntressTrackingIndicator"));

        protected void Start()
        {
            characterBody = GetComponent<CharacterBody>();
            inputBank = GetComponent<InputBankTest>();
        }

        public HurtBox GetTrackingTarget() => trackingTarget;
        protected void OnEnable() => indicator.active = true;
        protected void OnDisable() => indicator.active = false;
    }

    public enum EffectIndex { Invalid = -1 }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public float genericFloat;
        public GameObject rootObject;
        public int modelChildIndex = -1;
        public HurtBox hurtBox;

        public void SetChildLocatorTransformReference(GameObject rootObject, int childIndex)
        {
            this.rootObject = rootObject;
            modelChildIndex = childIndex;
        }

        public void SetHurtBoxReference(HurtBox hurtBox) => this.hurtBox = hurtBox;
    }

    // An effect is the prefab placed where the data says, for a while.
    public static class EffectManager
    {
        /// <summary>
        /// transmit is ignored in this stub, so an effect is only made locally, whereas in the game
        /// it is also sent to the other clients.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab) return;
            GameObject effect = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            effect.transform.localScale = Vector3.one * effectData.scale;
            UnityEngine.Object.Destroy(effect, Math.Max(effectData.genericFloat, 2f));
        }

        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) =>
            SpawnEffect(effectPrefab, new EffectData { origin = position, rotation = rotation }, transmit);

        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit) =>
            SpawnEffect(effectPrefab, new EffectData { origin = hitPos, rotation = Util.QuaternionSafeLookRotation(normal) }, transmit);

        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            ModelLocator locator = obj ? obj.GetComponent<ModelLocator>() : null;
            Transform muzzle = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ChildLocator>()?.FindChild(muzzleName) : null;
            SpawnEffect(effectPrefab, new EffectData { origin = muzzle ? muzzle.position : obj.transform.position }, transmit);
        }
    }

    public static class EffectCatalog
    {
        internal static readonly List<GameObject> effects = new List<GameObject>();
        public static EffectIndex FindEffectIndexFromPrefab(GameObject effectPrefab) => (EffectIndex)effects.IndexOf(effectPrefab);
    }

    public static class ColorCatalog
    {
        public enum ColorIndex { None, VoidItem }
        public static Color32 GetColor(ColorIndex colorIndex) => colorIndex == ColorIndex.VoidItem ? new Color32(237, 127, 205, 255) : new Color32(255, 255, 255, 255);
    }

    public static class InstanceTracker
    {
        public static List<T> GetInstancesList<T>() where T : MonoBehaviour => Host.live.OfType<T>().Where(t => t && t.isActiveAndEnabled).ToList();
    }

    public static class Util
    {
        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = Physics.RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction)
                .FirstOrDefault(h => h.collider.transform.root != bodyObject.transform.root && h.collider.GetComponent<HurtBox>()?.healthComponent?.gameObject != bodyObject);
            return hitInfo.collider;
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);
        /// <summary>
        /// upwards is ignored in this stub, so the result always uses world up, while the game's
        /// overload passes it on to Quaternion.LookRotation.
        /// </summary>
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 upwards) => QuaternionSafeLookRotation(forward);
        public static uint PlaySound(string soundString, GameObject gameObject) => AkSoundEngine.PostEvent(soundString, gameObject);
        /// <summary>
        /// attackSpeedStat is ignored in this stub, whereas the game also sets a sound parameter
        /// from it before it posts the event.
        /// </summary>
        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat) => AkSoundEngine.PostEvent(soundString, gameObject);
        public static Vector3 GetCorePosition(GameObject bodyObject) => bodyObject.GetComponent<CharacterBody>() is CharacterBody b && b ? b.corePosition : bodyObject.transform.position;
        /// <summary>
        /// This stub only checks that the object exists, while the game checks whether this client
        /// has network authority over it.
        /// </summary>
        public static bool HasEffectiveAuthority(GameObject gameObject) => gameObject;
        public static bool CheckRoll(float percentChance) => percentChance > 0f && UnityEngine.Random.Range(0f, 100f) < percentChance;

        public static void Swap<T>(ref T a, ref T b)
        {
            T t = a;
            a = b;
            b = t;
        }
    }
}

namespace RoR2.Audio
{
    public class LoopSoundDef : ScriptableObject
    {
        public string startSoundName;
    }

    public static class LoopSoundManager
    {
        public struct SoundLoopPtr
        {
            public uint playingId;
        }

        public static SoundLoopPtr PlaySoundLoopLocal(GameObject gameObject, LoopSoundDef loopSoundDef) => new SoundLoopPtr { playingId = AkSoundEngine.PostEvent(loopSoundDef?.startSoundName, gameObject) };
        public static void StopSoundLoopLocal(SoundLoopPtr ptr) => AkSoundEngine.StopPlayingID(ptr.playingId);
    }
}
