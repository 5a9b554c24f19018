/*
 * Builds skill slots, skill families and skill defs on a body prefab, and registers the families
 * and defs through Content. The usual order is as follows. ClearGenericSkills removes the existing
 * slots. CreateGenericSkillWithSkillFamily adds one slot with a new family for each SkillSlot and
 * links it into the prefab's SkillLocator. CreateSkillDef turns a SkillDefInfo into a registered
 * SkillDef. The Add...Skills methods then append those defs to a slot's family, which they find
 * through the SkillLocator, so each slot must exist before skills are added to it.
 */
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace SybilMod.Modules
{
    public static class Skills
    {
        public static void ClearGenericSkills(GameObject targetPrefab)
        {
            foreach (GenericSkill genericSkill in targetPrefab.GetComponents<GenericSkill>())
            {
                // DestroyImmediate removes the components at once, while Destroy would wait until
                // the end of the frame, so new slots added right after do not sit beside the old
                // ones. The SkillLocator's slot fields are not cleared here and keep referring to
                // the removed components until new slots are assigned.
                Object.DestroyImmediate(genericSkill);
            }
        }

        /// <summary>
        /// Adds an empty skill slot with its own family and puts it in the SkillLocator's slot.
        /// </summary>
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, SkillSlot skillSlot)
        {
            GenericSkill skill = targetPrefab.AddComponent<GenericSkill>();
            // The SkillSlot enum name is appended. A prefab named "SybilBody" with Primary gives
            // "SybilBodyPrimary", and the family below becomes "SybilBodyPrimaryFamily".
            skill.skillName = targetPrefab.name + skillSlot;

            SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();
            newFamily.name = targetPrefab.name + skillSlot + "Family";
            // Sets the backing field directly. The family is then registered so that the game
            // loads it along with the defs.
            skill._skillFamily = newFamily;
            Content.AddSkillFamily(newFamily);

            // The prefab needs a SkillLocator, or the assignments below throw. A slot value other
            // than the four handled leaves the locator unchanged, but the component and family are
            // still added and registered.
            SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
            switch (skillSlot)
            {
                case SkillSlot.Primary:
                    skillLocator.primary = skill;
                    break;
                case SkillSlot.Secondary:
                    skillLocator.secondary = skill;
                    break;
                case SkillSlot.Utility:
                    skillLocator.utility = skill;
                    break;
                case SkillSlot.Special:
                    skillLocator.special = skill;
                    break;
            }
            return skill;
        }

        public static void AddPrimarySkills(GameObject targetPrefab, params SkillDef[] skillDefs)
        {
            // Reads the family from the locator's primary slot, so
            // CreateGenericSkillWithSkillFamily must already have run for Primary. The three
            // methods below need the same for their own slots.
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        }

        public static void AddSecondarySkills(GameObject targetPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        }

        public static void AddUtilitySkills(GameObject targetPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        }

        public static void AddSpecialSkills(GameObject targetPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);
        }

        // The first variant is the family's default.
        private static void AddSkillsToFamily(SkillFamily skillFamily, SkillDef[] skillDefs)
        {
            // Concat appends after the existing variants. AddPrimarySkills(a) followed by
            // AddPrimarySkills(b, c) gives a, b, c, so a stays the default. Duplicates are kept,
            // so passing the same def twice gives two variants. Each call builds a new array and
            // replaces the old one.
            skillFamily.variants = skillFamily.variants
                .Concat(skillDefs.Select(skillDef => new SkillFamily.Variant { skillDef = skillDef }))
                .ToArray();
        }

        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            // Builds a plain SkillDef. The generic form below builds a SkillDef subclass from the
            // same info.
            return CreateSkillDef<SkillDef>(skillDefInfo);
        }

        public static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();

            // Both the asset name and skillName come from skillName.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillName = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon;

            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;

            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;

            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;

            // Every call creates and registers a new def, even when the same info was used before.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }
    }

    /// <summary>
    /// What a skill def is made from. Unset fields keep these defaults.
    /// </summary>
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        /// <summary>
        /// The defaults are: any state may interrupt the skill, it holds one charge, it counts as a
        /// combat skill and it ends sprinting. The recharge interval stays 0 and mustKeyPress stays
        /// false unless they are set.
        /// </summary>
        public InterruptPriority interruptPriority = InterruptPriority.Any;

        public float baseRechargeInterval;
        public int baseMaxStock = 1;

        public bool mustKeyPress;
        public bool isCombatSkill = true;
        public bool cancelSprintingOnActivation = true;

        /// <summary>
        /// Leaves every field at its default, for callers who set the fields one by one.
        /// </summary>
        public SkillDefInfo()
        {
        }

        /// <summary>
        /// A primary: no cooldown, held to repeat, interruptible by anything. An agile primary
        /// can be used while sprinting without ending the sprint.
        /// </summary>
        public SkillDefInfo(string skillName,
                            string skillNameToken,
                            string skillDescriptionToken,
                            Sprite skillIcon,
                            SerializableEntityStateType activationState,
                            string activationStateMachineName,
                            bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;

            // agile set to true gives cancelSprintingOnActivation false. Every field not set here
            // keeps its default from above.
            cancelSprintingOnActivation = !agile;
        }
    }
}
