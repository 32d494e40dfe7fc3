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
                Destroy(this);
                return;
            }
            stopwatch += Time.fixedDeltaTime;
            if(stopwatch >= 1f)
            {
                stopwatch = 0f;
                hits++;

                var damageinfo = new DamageInfo();
                damageinfo.attacker = attacker;
                damageinfo.inflictor = attacker;
                damageinfo.damage = damage;
                damageinfo.crit = crit;
                damageinfo.position = target.transform.position;
                damageinfo.procCoefficient = 0f;
                damageinfo.damageColorIndex = (DamageColorIndex)16;
                damageinfo.inflictedHurtbox = this.target;
                target.healthComponent.TakeDamage(damageinfo);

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
