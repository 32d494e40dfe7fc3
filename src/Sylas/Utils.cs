/*
 * Static helpers that build game content in code: skill defs and one-variant skill families
 * registered through R2API, skin info that toggles meshes, named hitbox groups and entity state
 * machines, plus two vector helpers for flat facing and ground snapping.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Navigation;
using RoR2.Skills;
using System;
using System.Linq;
using UnityEngine;

namespace Sylas
{
    internal class Utils
    {
        /// <summary>
        /// Creates and registers a skill def of any SkillDef subtype. The name token also serves as
        /// the internal skillName, and passing no keyword tokens gives an empty array.
        /// </summary>
        internal static T NewSkillDef<T>(Type activationState, string activationStateMachineName, int baseMaxStock, float baseRechargeInterval,
            bool beginSkillCooldownOnSkillEnd, bool canceledFromSprinting, bool fullRestockOnAssign, InterruptPriority interruptPriority,
            bool isCombatSkill, bool mustKeyPress, bool cancelSprintingOnActivation, int rechargeStock, int requiredStock, int stockToConsume,
            Sprite icon, string skillNameToken, string skillDescriptionToken, params string[] keywordTokens) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            skillDef.activationState = new SerializableEntityStateType(activationState);
            skillDef.activationStateMachineName = activationStateMachineName;
            skillDef.baseMaxStock = baseMaxStock;
            skillDef.baseRechargeInterval = baseRechargeInterval;
            skillDef.beginSkillCooldownOnSkillEnd = beginSkillCooldownOnSkillEnd;
            skillDef.canceledFromSprinting = canceledFromSprinting;
            skillDef.fullRestockOnAssign = fullRestockOnAssign;
            skillDef.interruptPriority = interruptPriority;
            skillDef.isCombatSkill = isCombatSkill;
            skillDef.mustKeyPress = mustKeyPress;
            skillDef.cancelSprintingOnActivation = cancelSprintingOnActivation;
            skillDef.rechargeStock = rechargeStock;
            skillDef.requiredStock = requiredStock;
            skillDef.stockToConsume = stockToConsume;
            skillDef.icon = icon;
            skillDef.skillName = skillNameToken;
            skillDef.skillNameToken = skillNameToken;
            skillDef.skillDescriptionToken = skillDescriptionToken;
            skillDef.keywordTokens = keywordTokens;
            ContentAddition.AddSkillDef(skillDef);
            return skillDef;
        }

        /// <summary>
        /// Adds a GenericSkill to obj whose family has exactly one variant, the given skill, and
        /// registers that family; each call on the same object adds another GenericSkill slot.
        /// </summary>
        internal static GenericSkill NewGenericSkill(GameObject obj, SkillDef skill)
        {
            GenericSkill generic = obj.AddComponent<GenericSkill>();
            SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();
            newFamily.variants = new SkillFamily.Variant[] { new SkillFamily.Variant { skillDef = skill } };
            generic._skillFamily = newFamily;
            ContentAddition.AddSkillFamily(newFamily);
            return generic;
        }

        //one skin a mesh: that mesh shown, the others hidden
        internal static SkinDefInfo CreateNewSkinDefInfo(SkinnedMeshRenderer[] childList, GameObject rootObject, string skinName, string meshName, CharacterModel.RendererInfo[] rendererInfos, UnlockableDef unlockableDef = null)
        {
            // Renderers whose names contain FX get no activation entry, so switching skins leaves
            // them as they are; every other renderer is shown only when its name equals meshName
            // exactly. For example, with children Body, BodyAlt and SwordFX and meshName BodyAlt,
            // Body is hidden, BodyAlt is shown and SwordFX is skipped.
            return new SkinDefInfo
            {
                Name = skinName,
                NameToken = skinName,
                RootObject = rootObject,
                RendererInfos = rendererInfos,
                UnlockableDef = unlockableDef,
                GameObjectActivations = childList.Where(x => !x.name.Contains("FX")).Select(x => new SkinDef.GameObjectActivation
                {
                    gameObject = x.gameObject,
                    shouldActivate = x.name == meshName
                }).ToArray()
            };
        }

        /// <summary>
        /// The HitBoxGroup goes on the parent, not on the new child, and carries the given name.
        /// Each call adds another group component to the parent, and BasicMeleeSkillState finds a
        /// group by that name. The child's local scale sets the size of the box.
        /// </summary>
        internal static HitBoxGroup CreateHitbox(string name, Transform parent, Vector3 scale, Vector3 localPosition)
        {
            GameObject hitBoxObject = new GameObject(name);
            hitBoxObject.transform.parent = parent;
            hitBoxObject.transform.localPosition = localPosition;
            hitBoxObject.transform.localRotation = Quaternion.identity;
            hitBoxObject.transform.localScale = scale;

            HitBoxGroup hitBoxGroup = parent.gameObject.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = name;
            hitBoxGroup.hitBoxes = new HitBox[] { hitBoxObject.AddComponent<HitBox>() };
            return hitBoxGroup;
        }

        /// <summary>
        /// The given state is both the first state and the fallback main state; skill defs pick
        /// this machine when their activationStateMachineName matches customName.
        /// </summary>
        internal static EntityStateMachine NewStateMachine<T>(GameObject obj, string customName) where T : EntityState
        {
            EntityStateMachine stateMachine = obj.AddComponent<EntityStateMachine>();
            stateMachine.customName = customName;
            stateMachine.initialStateType = new SerializableEntityStateType(typeof(T));
            stateMachine.mainStateType = new SerializableEntityStateType(typeof(T));
            return stateMachine;
        }

        /// <summary>
        /// Drops the vertical part and normalizes, so (3, 5, 4) gives (0.6, 0, 0.8); a straight-up
        /// or straight-down vector gives zero.
        /// </summary>
        internal static Vector3 GetForwardDirection(Vector3 direction)
        {
            return new Vector3(direction.x, 0f, direction.z).normalized;
        }

        //the ground under the position, or the position itself in the air
        internal static Vector3 FindNearestNodePosition(Vector3 position, MapNodeGroup.GraphType graphType)
        {
            RaycastHit hit;
            // The ray starts 5 units above the position and reaches 500 units down against world
            // geometry only, so it finds ground up to 5 above or 495 below; a miss returns the
            // position unchanged.
            if (graphType == MapNodeGroup.GraphType.Ground && Physics.Raycast(new Ray(position + Vector3.up * 5f, Vector3.down), out hit, 500f, LayerIndex.world.mask))
            {
                return hit.point;
            }
            return position;
        }
    }
}
