/*
 * Fires one lunar shard projectile from this object's position at the target once delay seconds (1
 * by default) have passed. It uses the owner's damage and crit values and plays a muzzle flash at
 * the owner's named muzzle. The object then destroys itself either way; if the owner or target is
 * gone, nothing is fired.
 */
using RoR2.Projectile;
using RoR2;
using UnityEngine;

namespace Sylas
{
    class DelayedLunarFire : MonoBehaviour
    {
        public float delay = 1f;
        public string muzzle;
        public GameObject owner;
        public GameObject target;
        public float damage;
        public bool crit;
        float stopwatch;
        void FixedUpdate()
        {
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch >= delay)
            {
                if (owner && target)
                {
                    EffectManager.SimpleMuzzleFlash(Prefabs.Load<GameObject>("RoR2/Base/Brother/MuzzleflashLunarShard.prefab"), owner, muzzle, true);
                    // The shot is aimed along the direction from here to the target, uses a force
                    // of 50, and passes the target into the projectile.
                    ProjectileManager.instance.FireProjectile(Prefabs.Load<GameObject>("RoR2/Base/Brother/LunarShardProjectile.prefab"), transform.position, Quaternion.LookRotation((target.transform.position - transform.position).normalized), owner, damage, 50f, crit, DamageColorIndex.Default, target);
                }
                Destroy(gameObject);
            }
        }
    }
}
