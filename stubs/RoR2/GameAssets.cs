// Stand-in for the game's asset files (Addressables and legacy paths): each asset is a blank placeholder named after its path,
// loaded once, with the components that the mod reads from it. A ...Body.prefab is a whole body with its model, hurt box and
// Body and Weapon state machines; a ...Master.prefab a master for the body of the same name; game definitions come from their catalogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KinematicCharacterController;
using RoR2.Audio;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    static class GameAssets
    {
        static readonly Dictionary<string, UnityEngine.Object> loaded = new Dictionary<string, UnityEngine.Object>();

        internal static T Load<T>(string path) where T : UnityEngine.Object => (T)Load(typeof(T), path);

        internal static UnityEngine.Object Load(Type type, string path)
        {
            if (loaded.TryGetValue(path, out UnityEngine.Object asset)) return asset;
            string name = Path.GetFileNameWithoutExtension(path);
            ContentCatalogs.Load();
            // An EquipmentDef is taken from the loaded EquipmentCatalog by file name, a Material
            // is a new Standard-shader one, a Sprite wraps a 1x1 texture, and any other type is a
            // new blank instance, where the game loads the authored asset.
            asset = type == typeof(GameObject) ? Prefab(name)
                : type == typeof(EquipmentDef) ? EquipmentCatalog.equipmentDefs.First(e => e.name == name)
                : type == typeof(Material) ? new Material(Shader.Find("Standard"))
                : type == typeof(Sprite) ? new Sprite { texture = new Texture2D(1, 1) { name = name } }
                : (UnityEngine.Object)Activator.CreateInstance(type);
            asset.name = name;
            return loaded[path] = asset;
        }

        static GameObject Prefab(string name)
        {
            GameObject go = new GameObject(name) { asset = true };
            if (name.EndsWith("Body")) Body(go);
            else if (name.EndsWith("Master"))
            {
                // The body is found by name rather than by an authored reference:
                // BeetleMonsterMaster becomes BeetleMaster, then BeetleBody.
                go.AddComponent<CharacterMaster>().bodyPrefab = Load<GameObject>(name.Replace("MonsterMaster", "Master").Replace("Master", "Body") + ".prefab");
                go.AddComponent<Inventory>();
            }
            else if (name.Contains("Projectile") || name.Contains("Tornado"))
            {
                foreach (Type t in new[] { typeof(ProjectileController), typeof(ProjectileDamage), typeof(TeamFilter), typeof(ProjectileTargetComponent), typeof(Rigidbody), typeof(SphereCollider) })
                    go.AddComponent(t);
                if (!name.EndsWith("DotZone"))
                {
                    go.AddComponent<ProjectileSimple>();
                    go.AddComponent<ProjectileSingleTargetImpact>();
                }
                go.layer = LayerIndex.projectile.intVal;
            }
            else if (name.Contains("Sun"))
            {
                go.AddComponent<GenericOwnership>();
                go.AddComponent<GrandParentSunController>();
                go.AddComponent<NetworkedBodyAttachment>();
            }
            else if (name.Contains("Laser")) Locator(go, Child(go, "LaserEnd"));
            else if (name.Contains("Tether")) go.AddComponent<TetherVfxOrigin>();
            else if (name.Contains("ItemTakenOrbEffect")) go.AddComponent<ItemTakenOrbEffect>().iconSpriteRenderer = Child(go, "Icon").AddComponent<SpriteRenderer>();
            else if (name.Contains("Tracer")) go.AddComponent<LineBetweenTransforms>().gameObject.AddComponent<LineRenderer>();
            else if (name.Contains("Ward")) go.AddComponent<TeamFilter>();
            else if (name.Contains("Backpack"))
            {
                go.AddComponent<EntityStateMachine>().mainStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));
                go.AddComponent<ChestBehavior>();
                go.AddComponent<SfxLocator>();
            }
            else if (name.StartsWith("Display")) Child(go, "mdl").AddComponent<MeshRenderer>().gameObject.AddComponent<ItemDisplay>();
            else go.AddComponent<ScaleParticleSystemDuration>();
            return go;
        }

        static GameObject Child(GameObject parent, string name, int layer = 0)
        {
            GameObject child = new GameObject(name) { layer = layer };
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        static ChildLocator Locator(GameObject go, params GameObject[] children)
        {
            ChildLocator locator = go.AddComponent<ChildLocator>();
            locator.transformPairs = children.Select(c => new ChildLocator.NameTransformPair { name = c.name, transform = c.transform }).ToArray();
            return locator;
        }

        static void Body(GameObject go)
        {
            foreach (Type t in new[] { typeof(NetworkIdentity), typeof(TeamComponent), typeof(CharacterBody), typeof(HealthComponent), typeof(InputBankTest), typeof(CharacterMotor),
                typeof(CharacterDirection), typeof(ModelLocator), typeof(SkillLocator), typeof(CameraTargetParams), typeof(KinematicCharacterMotor), typeof(Interactor),
                typeof(InteractionDriver), typeof(SfxLocator), typeof(Rigidbody), typeof(NetworkStateMachine), typeof(CharacterDeathBehavior) })
                go.AddComponent(t);
            go.GetComponent<Rigidbody>().isKinematic = true;
            go.GetComponent<CharacterBody>().baseNameToken = go.name.Replace("Body", "").ToUpper() + "_BODY_NAME";
            go.GetComponent<CharacterBody>().portraitIcon = new Texture2D(1, 1) { name = "tex" + go.name.Replace("Body", "") + "Icon" };
            go.GetComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
            go.GetComponent<CameraTargetParams>().cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            EntityStateMachine body = go.AddComponent<EntityStateMachine>();
            body.customName = "Body";
            body.mainStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.GenericCharacterMain));
            EntityStateMachine weapon = go.AddComponent<EntityStateMachine>();
            weapon.customName = "Weapon";
            weapon.mainStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));
            go.GetComponent<NetworkStateMachine>().stateMachines = new[] { body, weapon };
            go.GetComponent<CharacterDeathBehavior>().deathStateMachine = body;
            go.GetComponent<CharacterDeathBehavior>().deathState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.GenericCharacterDeath));

            GameObject modelBase = Child(go, "ModelBase");
            GameObject model = Child(modelBase, "mdl" + go.name.Replace("Body", ""));
            GameObject hurtBoxObject = Child(model, "HurtBox", LayerIndex.entityPrecise.intVal);
            // A single sphere hurt box of radius 1 stands for the whole model and is also its
            // bullseye, where game bodies have hurt boxes fitted to their models.
            hurtBoxObject.AddComponent<SphereCollider>().radius = 1f;
            HurtBox hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            HurtBoxGroup group = model.AddComponent<HurtBoxGroup>();
            hurtBox.healthComponent = go.GetComponent<HealthComponent>();
            hurtBox.hurtBoxGroup = group;
            hurtBox.isBullseye = true;
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            group.bullseyeCount = 1;
            model.AddComponent<Animator>();
            model.AddComponent<CharacterModel>().body = go.GetComponent<CharacterBody>();
            Locator(model, Child(model, "center"));
            go.GetComponent<ModelLocator>().modelTransform = model.transform;
            go.GetComponent<ModelLocator>().modelBaseTransform = modelBase.transform;
            go.GetComponent<CharacterDirection>().targetTransform = modelBase.transform;
            Child(go, "CameraPivot");
            go.GetComponent<CharacterBody>().aimOriginTransform = Child(go, "AimOrigin").transform;
        }
    }
}
