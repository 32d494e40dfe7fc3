/*
 * Controls the hook projectile's chains and impact. On Start it registers itself with the owner's
 * Behaviour, draws chains from each of the owner's hands to the projectile, and starts the flight
 * sound. The chain colour depends on the skin, or on the elite colour when an elite state is
 * active. On the first collision it records the impact point and whether a hurtbox was hit, and if
 * so whether that body flies. It sticks to the hurtbox's transform and stops moving. It destroys
 * itself once the owner is gone or it is maxDist from its spawn point.
 */
using UnityEngine;
using RoR2;
using RoR2.Projectile;

namespace Sylas
{
    class HookBehaviour : MonoBehaviour
    {
        bool collided;
        Behaviour behaviour;
        GameObject owner;
        LineRenderer line;
        ProjectileSimple simple;
        Rigidbody rb;
        Collider collider;
        /// <summary>
        /// Playing ID of the flight sound, used by OnDisable to stop exactly that sound.
        /// </summary>
        uint ID;
        Vector3 startingPos;

        public LineBetweenTransforms line0;
        public LineBetweenTransforms line1;

        void Awake()
        {
            line = GetComponent<LineRenderer>();
            simple = GetComponent<ProjectileSimple>();
            rb = GetComponent<Rigidbody>();
            collider = GetComponent<Collider>();
        }

        void Start()
        {
            startingPos = transform.position;
            owner = GetComponent<ProjectileController>().owner;
            behaviour = owner.GetComponent<Behaviour>();
            if (behaviour)
            {
                behaviour.hookProjectile = gameObject;
                var childLocator = owner.GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>();
                var baseSkin = behaviour.characterBody.skinIndex == 0;
                // Skin 0 gets one chain colour and other skins another. An active elite state
                // overrides both with chainColor.
                var color = baseSkin ? new Color32(255, 55, 96, 255) : new Color32(255, 145, 55, 255);
                if (behaviour.currentElite != Behaviour.Elite.None)
                {
                    color = behaviour.chainColor;
                }
                line0.transformNodes = new Transform[2]
                {
                   childLocator.FindChild("hand.l"),
                   transform,
                };
                line0.lineRenderer.material = baseSkin ? Prefabs.chainHookMat0 : Prefabs.chainHookMat1; 
                line0.lineRenderer.startColor = color;
                line0.lineRenderer.endColor = color;

                line1.transformNodes = new Transform[2]
                {
                   childLocator.FindChild("hand.r"),
                   transform,
                };
                // The second chain reuses the material chosen for the first, so both chains always
                // match.
                line1.lineRenderer.material = line0.lineRenderer.material;
                line1.lineRenderer.startColor = color;
                line1.lineRenderer.endColor = color;

                ID = AkSoundEngine.PostEvent("Play_Sylas_Hook_Missile", base.gameObject);
            }
        }

        void OnDisable()
        {
            AkSoundEngine.StopPlayingID(ID);
        }

        public void RpcProjectileImpact()
        {

        }

        public void OnCollisionEnter(Collision collision)
        {
            ContactPoint[] contacts = collision.contacts;
            ProjectileImpactInfo impactInfo = new ProjectileImpactInfo
            {
                collider = collision.collider,
                estimatedPointOfImpact = ProjectileController.EstimateContactPoint(contacts, collision.collider),
                estimatedImpactNormal = ProjectileController.EstimateContactNormal(contacts)
            };
            // The collided flag makes only the first contact count; later contacts are ignored.
            if (!collided && impactInfo.collider)
            {
                collided = true;
                AkSoundEngine.PostEvent("Play_Sylas_Hook_Hit", base.gameObject);
                var hurtBox = impactInfo.collider.GetComponent<HurtBox>();
                if (hurtBox)
                {
                    // Parenting the hook to the hit collider makes it follow a moving enemy.
                    transform.parent = impactInfo.collider.transform;
                }
                behaviour.enemyHook = hurtBox;
                // enemyHookAirborne is true only for a hurtbox hit on a flying body; a world hit
                // sets both flags false.
                behaviour.enemyHookAirborne = hurtBox ? hurtBox.healthComponent.body.isFlying : false;
                if (behaviour)
                {
                    behaviour.hookPos = impactInfo.estimatedPointOfImpact;
                    behaviour.hooked = true;
                    // Turning off ProjectileSimple and zeroing the velocity holds the hook at the
                    // impact point.
                    simple.enabled = false;
                    rb.velocity = Vector3.zero;
                }
            }
        }

        void FixedUpdate()
        {
            // Distance is measured from the spawn point even after the hook attaches. A hooked
            // enemy that carries it more than maxDist (50 by default) away destroys it.
            if (!owner || Vector3.Distance(transform.position, startingPos) >= behaviour.maxDist)
            {
                Destroy(gameObject);
            }
        }
    }
}
