// Stand-in for the game's skills: skill definitions and families, the skill slots of a body, and
// each slot's stock, recharge and activation on its state machine.
using System;
using EntityStates;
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

    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public Skills.SkillFamily _skillFamily;

        public Skills.SkillFamily skillFamily => _skillFamily;

        public int stock { get; set; }

        public void AddOneStock()
        {
            stock++;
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
