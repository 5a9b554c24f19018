// Stand-in for the game's skills: skill definitions and families, the skill slots of a body, and
// each slot's stock, recharge, combo step and activation on its state machine.
using System;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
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

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;
    }

    // A skill slot: the family's default variant, its stock and recharge, and for a stepped
    // skill the next step, which goes back to the first once the grace time has passed outside
    // the skill's state.
    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public SkillFamily _skillFamily;

        public SkillFamily skillFamily => _skillFamily;
        /// <summary>
        /// In this stub the slot always runs the family's default variant; the game's slot follows
        /// the variant picked in the loadout and any skill override set on it.
        /// </summary>
        public SkillDef skillDef => _skillFamily ? _skillFamily.defaultSkillDef : null;

        public int stock { get; set; }
        private int step;

        private float rechargeStopwatch;
        private float stepResetTimer;
        private EntityState lastState;
        private EntityStateMachine stateMachine;

        private void Start()
        {
            if (!skillDef)
            {
                return;
            }
            stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            stock = skillDef.baseMaxStock;
        }

        public void AddOneStock()
        {
            stock++;
        }

        private void FixedUpdate()
        {
            if (!skillDef)
            {
                return;
            }
            if (stock < skillDef.baseMaxStock)
            {
                rechargeStopwatch += Time.fixedDeltaTime;
                // The stub recharges on the unscaled base interval; the game's slot waits out a
                // final interval that the body's cooldown scale and flat reductions can shorten.
                if (rechargeStopwatch >= skillDef.baseRechargeInterval)
                {
                    rechargeStopwatch = 0f;
                    stock = Math.Min(stock + skillDef.rechargeStock, skillDef.baseMaxStock);
                }
            }
            if (skillDef is SteppedSkillDef stepped)
            {
                stepResetTimer = stateMachine.state == lastState ? 0f : stepResetTimer + Time.fixedDeltaTime;
                if (stepResetTimer > stepped.stepGraceDuration)
                {
                    step = 0;
                }
            }
        }

        // Activates the skill's state when there is stock and the running (or next) state lets
        // the skill's priority interrupt it.
        public bool ExecuteIfReady()
        {
            if (!skillDef || !stateMachine || stock < skillDef.requiredStock || stateMachine.pendingPriority > skillDef.interruptPriority)
            {
                return false;
            }
            EntityState state = skillDef.activationState.Instantiate();
            if (skillDef is SteppedSkillDef stepped && state is SteppedSkillDef.IStepSetter stepSetter)
            {
                stepSetter.SetStep(step);
                step = (step + 1) % stepped.stepCount;
            }
            stock -= skillDef.stockToConsume;
            lastState = state;
            stepResetTimer = 0f;
            stateMachine.SetNextState(state);
            return true;
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool mustKeyPress;
        public bool isCombatSkill = true;
        public bool cancelSprintingOnActivation = true;
    }

    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter
        {
            void SetStep(int i);
        }

        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
        }

        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;

        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[defaultVariantIndex].skillDef : null;
    }
}
