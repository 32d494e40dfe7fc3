/*
 * Deals damage over time to a single hurtbox. Once per second it applies the set damage with a
 * proc coefficient of 0 and spawns a lightning impact effect. It removes itself after five hits or
 * as soon as the target is gone.
 */
using RoR2;
using UnityEngine;
namespace Sylas
{
    class ShockBehaviour : MonoBehaviour
    {
        public GameObject attacker;
        public float damage;
        public bool crit;
        public HurtBox target;

        float stopwatch;
        int hits;
        void FixedUpdate()
        {
            if (!target)
            {
                // Only this component is destroyed; the GameObject it sits on remains.
                Destroy(this);
                return;
            }
            stopwatch += Time.fixedDeltaTime;
            // The first hit lands after 1 s, so five hits take 5 s; for example, a damage of 10
            // deals 50 in total.
            if(stopwatch >= 1f)
            {
                stopwatch = 0f;
                hits++;

                var damageInfo = new DamageInfo();
                damageInfo.attacker = attacker;
                damageInfo.inflictor = attacker;
                damageInfo.damage = damage;
                damageInfo.crit = crit;
                damageInfo.position = target.transform.position;
                damageInfo.procCoefficient = 0f;
                damageInfo.damageColorIndex = (DamageColorIndex)16;
                damageInfo.inflictedHurtbox = this.target;
                target.healthComponent.TakeDamage(damageInfo);

                EffectManager.SimpleEffect(Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/OmniImpactVFXLightning.prefab"), target.transform.position, Quaternion.identity, true);
                
                if (hits >= 5)
                {
                    Destroy(this);
                    return;
                }
            }
        }
    }
}
