// Stand-in for Risk of Rain 2's character parts: masters and summons, motor, input, model, skins, locators and the plain
// components that only keep their settings.
using System;
using System.Collections.Generic;
using System.Linq;
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public uint money;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public bool isBoss;
        CharacterBody body;
        public Inventory inventory => GetComponent<Inventory>();
        public CharacterBody GetBody() => body;
        public GameObject GetBodyObject() => body ? body.gameObject : null;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            body = Instantiate(bodyPrefab, position, rotation).GetComponent<CharacterBody>();
            body.master = this;
            body.isBoss = isBoss;
            body.teamComponent.teamIndex = teamIndex;
            inventory.onInventoryChanged += body.OnInventoryChanged;
            body.OnInventoryChanged();
            body.RecalculateStats();
            body.healthComponent.health = body.maxHealth;
            return body;
        }
    }

    public class MasterSummon
    {
        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject summonerBodyObject;
        public bool ignoreTeamMemberLimit;
        public Inventory inventoryToCopy;
        public TeamIndex? teamIndexOverride;

        /// <summary>
        /// ignoreTeamMemberLimit is never read in this stub, so every call makes a summon, whereas
        /// the game's MasterSummon can refuse one when the team already has its full number of
        /// members.
        /// </summary>
        public CharacterMaster Perform()
        {
            CharacterMaster master = UnityEngine.Object.Instantiate(masterPrefab).GetComponent<CharacterMaster>();
            master.teamIndex = teamIndexOverride ?? (summonerBodyObject ? summonerBodyObject.GetComponent<TeamComponent>().teamIndex : master.teamIndex);
            if (inventoryToCopy) master.inventory.CopyItemsFrom(inventoryToCopy);
            master.SpawnBody(position, rotation);
            return master;
        }
    }

    // Moves the body: velocity slowed by its acceleration, root motion, gravity and the ground plane.
    public class CharacterMotor : MonoBehaviour, ICharacterController
    {
        public Vector3 velocity;
        public Vector3 rootMotion;
        public float walkSpeedPenaltyCoefficient = 1f;
        public CharacterDirection characterDirection;
        public bool muteWalkMotion;
        public float mass = 100f;
        public float airControl = 0.25f;
        public bool disableAirControlUntilCollision;
        public bool generateParametersOnAwake = true;
        public bool isGrounded { get; private set; } = true;
        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();

        /// <summary>
        /// The floor is the plane y = 0 in this stub, and the body collides with nothing else,
        /// whereas the game's motor moves through the kinematic controller and collides with the
        /// level geometry.
        /// </summary>
        void FixedUpdate()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            float dt = Time.fixedDeltaTime;
            if (!isGrounded) velocity.y -= 30f * dt;
            Vector3 flat = new Vector3(velocity.x, 0, velocity.z);
            float step = (body ? body.acceleration : 80f) * dt * (isGrounded ? 1f : airControl);
            flat = flat.magnitude <= step ? Vector3.zero : flat - flat.normalized * step;
            velocity = new Vector3(flat.x, velocity.y, flat.z);
            transform.position += velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            float foot = body ? body.footPosition.y : transform.position.y;
            isGrounded = foot <= 0.001f && velocity.y <= 0f;
            if (foot < 0f)
            {
                transform.position += Vector3.up * -foot;
                velocity.y = Math.Max(0f, velocity.y);
            }
        }

        internal void ForceUnground() => isGrounded = false;
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        public Animator modelAnimator;
        public float turnSpeed = 360f;
        /// <summary>
        /// Setting forward turns the target at once, and turnSpeed is never used in this stub,
        /// while the game's CharacterDirection turns toward the wanted yaw at that speed over
        /// several frames.
        /// </summary>
        public Vector3 forward
        {
            get => targetTransform ? targetTransform.forward : transform.forward;
            set { if (targetTransform) targetTransform.forward = value; else transform.forward = value; }
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;
        public ButtonState skill1, skill2, skill3, skill4;
        public Vector3 aimOrigin => GetComponent<CharacterBody>() is CharacterBody b && b.aimOriginTransform ? b.aimOriginTransform.position : transform.position;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
        public bool dontReleaseModelOnDeath, autoUpdateModelTransform = true, dontDetatchFromParent, noCorpse, normalizeToFloor, preserveModel;
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        public int FindChildIndex(string childName) => Array.FindIndex(transformPairs, p => p.name == childName);
        public Transform FindChild(int childIndex) => childIndex >= 0 && childIndex < transformPairs.Length ? transformPairs[childIndex].transform : null;
        public Transform FindChild(string childName) => FindChild(FindChildIndex(childName));
    }

    public class CharacterCameraParams : ScriptableObject { }

    public class CameraTargetParams : MonoBehaviour
    {
        public enum AimType { Standard, Aura }

        public class AimRequest : IDisposable
        {
            public AimType aimType;
            /// <summary>
            /// Disposing does nothing in this stub, whereas in the game it withdraws the request so
            /// that the camera goes back to its earlier aim type.
            /// </summary>
            public void Dispose() { }
        }

        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        public Vector2 recoil;
        public bool dontRaycastToPivot;

        public AimRequest RequestAimType(AimType aimType) => new AimRequest { aimType = aimType };
    }

    public static class CameraRigController
    {
        /// <summary>
        /// This stub gives back the ray unchanged with zero extra distance, while the game's
        /// version can move the ray onto the camera that follows the target and reports the added
        /// length.
        /// </summary>
        public static Ray ModifyAimRayIfApplicable(Ray originalAimRay, GameObject target, out float extraRaycastDistance)
        {
            extraRaycastDistance = 0f;
            return originalAimRay;
        }
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public bool autoPopulateLightInfos;
        public List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();
        public SkinnedMeshRenderer mainSkinnedMeshRenderer;
        public int invisibilityCount;
    }

    public class TemporaryOverlayInstance
    {
        public GameObject gameObject;
        public float duration;
        public bool destroyComponentOnEnd;
        public Material originalMaterial;
        public AnimationCurve alphaCurve;
        public bool animateShaderAlpha;

        public void AddToCharacterModel(CharacterModel characterModel) => characterModel.temporaryOverlays.Add(this);
    }

    public static class TemporaryOverlayManager
    {
        public static TemporaryOverlayInstance AddOverlay(GameObject gameObject) => new TemporaryOverlayInstance { gameObject = gameObject };
    }

    public class SkinDef : ScriptableObject
    {
        [Serializable]
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public string nameToken;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];
        public UnlockableDef unlockableDef;

        // Finds each of the prefab's parts in the spawned model by its path from the root.
        public void Apply(GameObject modelObject)
        {
            Transform Find(Transform part)
            {
                List<string> path = new List<string>();
                for (Transform t = part; t && t != rootObject.transform; t = t.parent) path.Insert(0, t.name);
                return path.Count == 0 ? modelObject.transform : modelObject.transform.Find(string.Join("/", path));
            }
            foreach (GameObjectActivation a in gameObjectActivations) Find(a.gameObject.transform)?.gameObject.SetActive(a.shouldActivate);
            foreach (CharacterModel.RendererInfo r in rendererInfos)
                if (Find(r.renderer.transform)?.GetComponent<Renderer>() is Renderer renderer) renderer.material = r.defaultMaterial;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex = -1;
        public event Action<int> onSkinApplied;

        void Start()
        {
            CharacterModel model = GetComponent<CharacterModel>();
            if (model && model.body) ApplySkin((int)model.body.skinIndex);
        }

        public void ApplySkin(int skinIndex)
        {
            if (skinIndex < 0 || skinIndex >= skins.Length) return;
            skins[skinIndex].Apply(gameObject);
            currentSkinIndex = skinIndex;
            CharacterModel model = GetComponent<CharacterModel>();
            if (model && model.body) model.body.skinIndex = (uint)skinIndex;
            onSkinApplied?.Invoke(skinIndex);
        }
    }

    public class HitBox : MonoBehaviour { }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public static readonly LayerIndex world = new LayerIndex { intVal = Physics.worldLayer };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 22 };
        public static readonly LayerIndex fakeActor = new LayerIndex { intVal = 23 };
        public static readonly LayerIndex projectile = new LayerIndex { intVal = 14 };
        /// <summary>
        /// The team is ignored here, so every team gets fakeActor, whereas the game gives the
        /// player team a separate fake layer.
        /// </summary>
        public static LayerIndex GetAppropriateFakeLayerForTeam(TeamIndex teamIndex) => fakeActor;
    }

    public class Interactor : MonoBehaviour
    {
        public float maxInteractionDistance = 1f;
    }

    public class InteractionDriver : MonoBehaviour
    {
        public bool highlightInteractor;
    }

    public class SfxLocator : MonoBehaviour
    {
        public string deathSound, barkSound, openSound, landingSound, fallDamageSound, aliveLoopStart, aliveLoopStop;
    }

    public class FootstepHandler : MonoBehaviour
    {
        public string baseFootstepString, sprintFootstepOverrideString;
        public bool enableFootstepDust;
        public GameObject footstepDustPrefab;
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }

    public class ItemDisplay : MonoBehaviour { }
    public class GenericOwnership : MonoBehaviour { public GameObject ownerObject; }
    public class GrandParentSunController : MonoBehaviour { public float cycleInterval = 1f; }
    public class ScaleParticleSystemDuration : MonoBehaviour { public float newDuration = 1f; }
    public class ItemTakenOrbEffect : MonoBehaviour { public SpriteRenderer iconSpriteRenderer; }
    public class TetherVfx : MonoBehaviour { }

    public class TetherVfxOrigin : MonoBehaviour
    {
        public List<Transform> tetheredTransforms = new List<Transform>();
        public void SetTetheredTransforms(List<Transform> newTransforms) => tetheredTransforms = newTransforms.ToList();
    }

    public class LineBetweenTransforms : MonoBehaviour
    {
        public Transform[] transformNodes = new Transform[0];
        public LineRenderer lineRenderer => GetComponent<LineRenderer>();
    }

    public class NetworkedBodyAttachment : MonoBehaviour
    {
        public GameObject attachedBodyObject;
        /// <summary>
        /// This stub only parents and centres the object, while the game also spawns it on the
        /// network.
        /// </summary>
        public void AttachToGameObjectAndSpawn(GameObject newAttachedBodyObject)
        {
            attachedBodyObject = newAttachedBodyObject;
            transform.SetParent(newAttachedBodyObject.transform, false);
            transform.localPosition = Vector3.zero;
        }
    }

    public class Indicator
    {
        public GameObject owner;
        public GameObject visualizerPrefab;
        public Transform targetTransform;
        public bool active;
        public Indicator(GameObject owner, GameObject visualizerPrefab) { this.owner = owner; this.visualizerPrefab = visualizerPrefab; }
    }

    public class ChestBehavior : MonoBehaviour
    {
        public Transform dropTransform;
        public EntityStates.SerializableEntityStateType openState;
        public bool opened { get; private set; }

        public void Open()
        {
            opened = true;
            GetComponent<EntityStateMachine>().SetNextState(EntityStateCatalog.InstantiateState(openState));
        }
    }
}
