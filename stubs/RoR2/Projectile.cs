// Stand-in for Risk of Rain 2's projectiles: ProjectileManager spawns the prefab with owner, damage and team; it flies by its
// Rigidbody, and on impact with an enemy hurt box a single-target projectile deals its damage and is gone.
using UnityEngine;

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
        public Vector3 estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public bool cannotBeDeleted;
        public ProcChainMask procChainMask;
        public TeamFilter teamFilter => GetComponent<TeamFilter>();

        public void IgnoreCollisionsWithOwner(bool shouldIgnore)
        {
            Collider own = GetComponent<Collider>();
            if (own && owner)
                foreach (Collider c in owner.GetComponentsInChildren<Collider>(true)) Physics.IgnoreCollision(own, c, shouldIgnore);
        }

        public static Vector3 EstimateContactPoint(ContactPoint[] contacts, Collider collider) => contacts.Length > 0 ? contacts[0].point : collider.transform.position;
        public static Vector3 EstimateContactNormal(ContactPoint[] contacts) => contacts.Length > 0 ? contacts[0].normal : Vector3.zero;

        void OnCollisionEnter(Collision collision)
        {
            ProjectileImpactInfo info = new ProjectileImpactInfo
            {
                collider = collision.collider,
                estimatedPointOfImpact = EstimateContactPoint(collision.contacts, collision.collider),
                estimatedImpactNormal = EstimateContactNormal(collision.contacts)
            };
            foreach (IProjectileImpactBehavior behavior in GetComponents<IProjectileImpactBehavior>()) behavior.OnProjectileImpact(info);
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 60f;
        public float lifetime = 5f;
        float age;

        public void SetForwardSpeed(float speed)
        {
            desiredForwardSpeed = speed;
            GetComponent<Rigidbody>().velocity = transform.forward * speed;
        }

        /// <summary>
        /// Velocity is set only once here, where the game's ProjectileSimple keeps setting it every
        /// physics step.
        /// </summary>
        void Start() => SetForwardSpeed(desiredForwardSpeed);

        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= lifetime) Destroy(gameObject);
        }
    }

    public class ProjectileSingleTargetImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public bool destroyOnWorld = true;
        bool alive = true;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (!alive) return;
            ProjectileController controller = GetComponent<ProjectileController>();
            HurtBox hurtBox = impactInfo.collider.GetComponent<HurtBox>();
            if (hurtBox)
            {
                if (!Attacks.CanHit(hurtBox, controller.owner, controller.teamFilter.teamIndex)) return;
                ProjectileDamage damage = GetComponent<ProjectileDamage>();
                // No proc coefficient, impact effect or sound is applied, unlike the game's
                // single-target impact.
                hurtBox.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = controller.owner, inflictor = gameObject, damage = damage.damage, crit = damage.crit, force = transform.forward * damage.force,
                    position = impactInfo.estimatedPointOfImpact, damageType = damage.damageType, damageColorIndex = damage.damageColorIndex, inflictedHurtbox = hurtBox
                });
            }
            else if (!destroyOnWorld) return;
            alive = false;
            Destroy(gameObject);
        }
    }

    public class ProjectileTargetComponent : MonoBehaviour
    {
        public Transform target;
    }

    /// <summary>
    /// Empty in this stub, so nothing steers, unlike the game's component.
    /// </summary>
    public class ProjectileSteerTowardTarget : MonoBehaviour { }

    /// <summary>
    /// Only holds maxVelocity and does not move or home the missile as the game's controller does.
    /// </summary>
    public class MissileController : MonoBehaviour
    {
        public float maxVelocity = 25f;
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public GameObject target;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public float speedOverride;
        public ProcChainMask procChainMask;
        public DamageTypeCombo? damageTypeOverride;
    }

    public class ProjectileManager
    {
        public static ProjectileManager instance = new ProjectileManager();

        public void FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return;
            // Instantiated locally with no network spawn, and info.procChainMask is never copied
            // to the controller, unlike the game's manager.
            GameObject projectile = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            controller.owner = info.owner;
            if (controller.teamFilter) controller.teamFilter.teamIndex = Attacks.TeamOf(info.owner);
            controller.IgnoreCollisionsWithOwner(true);
            if (projectile.GetComponent<ProjectileDamage>() is ProjectileDamage damage)
            {
                damage.damage = info.damage;
                damage.force = info.force;
                damage.crit = info.crit;
                damage.damageColorIndex = info.damageColorIndex;
                if (info.damageTypeOverride.HasValue) damage.damageType = info.damageTypeOverride.Value;
            }
            if (info.target && projectile.GetComponent<ProjectileTargetComponent>() is ProjectileTargetComponent target) target.target = info.target.transform;
            if (info.speedOverride >= 0f && projectile.GetComponent<ProjectileSimple>() is ProjectileSimple simple) simple.desiredForwardSpeed = info.speedOverride;
        }

        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f, DamageTypeCombo? damageType = null) =>
            FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = prefab, position = position, rotation = rotation, owner = owner, damage = damage, force = force, crit = crit,
                damageColorIndex = damageColorIndex, target = target, speedOverride = speedOverride, damageTypeOverride = damageType
            });

        public void FireProjectileWithoutDamageType(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f) =>
            FireProjectile(prefab, position, rotation, owner, damage, force, crit, damageColorIndex, target, speedOverride);
    }
}
