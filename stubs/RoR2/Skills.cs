// Stand-in for Risk of Rain 2's skills and state machines: skill slots with stock and cooldown, skill definitions,
// and EntityStateMachine, which runs states (enter, fixed update, exit, next state, main state).
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public EntityState state { get; private set; }
        EntityState nextState;

        void Awake() => state = new Uninitialized { outer = this };

        void Start()
        {
            if (state is Uninitialized) SetState(EntityStateCatalog.InstantiateState(initialStateType.stateType != null ? initialStateType : mainStateType));
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state.FixedUpdate();
        }

        public void SetNextState(EntityState newNextState)
        {
            if (newNextState == null) return;
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType));

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state.OnExit();
            state = newState;
            state.OnEnter();
        }

        public bool CanInterruptState(InterruptPriority interruptPriority) => (nextState ?? state).GetMinimumInterruptPriority() <= interruptPriority;
        public bool HasPendingState() => nextState != null;

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
    }

    public class GenericSkill : MonoBehaviour
    {
        public SkillFamily _skillFamily;
        public string skillName;
        [NonSerialized] public int stock;
        [NonSerialized] public float rechargeStopwatch;
        [NonSerialized] public EntityStateMachine stateMachine;
        public SkillFamily skillFamily => _skillFamily;
        /// <summary>
        /// skillDef is always the family's default variant here, while in the game it follows the
        /// chosen loadout variant and any skill override.
        /// </summary>
        public SkillDef skillDef => _skillFamily ? _skillFamily.defaultSkillDef : null;
        /// <summary>
        /// maxStock and finalRechargeInterval are the SkillDef's base values only, while in the
        /// game the body's bonus stock and cooldown scale change them.
        /// </summary>
        public int maxStock => skillDef.baseMaxStock;
        public float finalRechargeInterval => skillDef.baseRechargeInterval;

        void Awake() => stock = maxStock;

        void Start() => stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);

        void FixedUpdate() => skillDef.OnFixedUpdate(this);

        public bool CanExecute() => skillDef && skillDef.CanExecute(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            skillDef.OnExecute(this);
            return true;
        }

        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) return;
            rechargeStopwatch += dt;
            if (rechargeStopwatch < finalRechargeInterval) return;
            stock = Math.Min(maxStock, stock + skillDef.rechargeStock);
            rechargeStopwatch = stock >= maxStock ? 0f : rechargeStopwatch - finalRechargeInterval;
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public float baseRechargeInterval;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, cancelSprintingOnActivation = true, fullRestockOnAssign = true,
            isCombatSkill = true, mustKeyPress;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public Sprite icon;
        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens = new string[0];

        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        public bool CanExecute(GenericSkill skillSlot) => IsReady(skillSlot) && skillSlot.stateMachine && !skillSlot.stateMachine.HasPendingState()
            && skillSlot.stateMachine.CanInterruptState(interruptPriority);

        public void OnExecute(GenericSkill skillSlot)
        {
            EntityState state = EntityStateCatalog.InstantiateState(activationState);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = skillSlot;
            skillSlot.stateMachine.SetInterruptState(state, interruptPriority);
            if (cancelSprintingOnActivation && skillSlot.GetComponent<CharacterBody>() is CharacterBody body) body.isSprinting = false;
            skillSlot.stock -= stockToConsume;
        }

        // The cooldown waits while the skill's own state runs when it begins on the skill's end.
        public void OnFixedUpdate(GenericSkill skillSlot)
        {
            if (!beginSkillCooldownOnSkillEnd || !skillSlot.stateMachine || skillSlot.stateMachine.state?.GetType() != activationState.stateType)
                skillSlot.RunRecharge(Time.fixedDeltaTime);
        }
    }

    public class HuntressTrackingSkillDef : SkillDef
    {
        public override bool IsReady(GenericSkill skillSlot) => skillSlot.GetComponent<HuntressTracker>()?.GetTrackingTarget() && base.IsReady(skillSlot);
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
        }

        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
        public SkillDef defaultSkillDef => variants.Length > defaultVariantIndex ? variants[defaultVariantIndex].skillDef : null;
    }
}
