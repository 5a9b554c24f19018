/*
 * Builds the AI master prefab for the body. It creates a blank master, makes aiming fast and
 * nearly undamped, and attaches one skill driver per behaviour. The AddDriver calls set the order
 * of the driver components, and BaseAI checks drivers in that order when choosing one. Heal at low
 * health comes first. Chase comes last as the catch-all, with no skill and unbounded range.
 */
using RoR2;
using RoR2.CharacterAI;
using SybilMod.Modules;
using UnityEngine;

namespace SybilMod.Survivors.Sybil
{
    public static class SybilAI
    {
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            GameObject aiMaster = Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);

            BaseAI baseAI = aiMaster.GetComponent<BaseAI>();
            baseAI.aimVectorDampTime = 0.1f;
            baseAI.aimVectorMaxSpeed = 360f;

            // Heal can be picked at any range, but only at or below half health and with the
            // special ready. It backs away from the enemy while healing.
            AISkillDriver heal = AddDriver(aiMaster, "Heal", SkillSlot.Special, 0f, Mathf.Infinity);
            heal.requireSkillReady = true;
            heal.maxUserHealthFraction = 0.5f;
            heal.movementType = AISkillDriver.MovementType.FleeMoveTarget;

            // Swing needs no readiness check and applies only within 6 units, closing in on the
            // target.
            AddDriver(aiMaster, "Swing", SkillSlot.Primary, 0f, 6f).movementType = AISkillDriver.MovementType.ChaseMoveTarget;

            // Throw covers 8 to 40 units. It needs line of sight and a confirmed aim, and it
            // strafes around the target.
            AISkillDriver throwWeapon = AddDriver(aiMaster, "Throw Dream Breaker", SkillSlot.Secondary, 8f, 40f);
            throwWeapon.requireSkillReady = true;
            throwWeapon.selectionRequiresTargetLoS = true;
            throwWeapon.activationRequiresAimConfirmation = true;
            throwWeapon.movementType = AISkillDriver.MovementType.StrafeMovetarget;

            // Slide is used from 12 to 30 units and only on the ground, to close distance.
            AISkillDriver slide = AddDriver(aiMaster, "Slide", SkillSlot.Utility, 12f, 30f);
            slide.requireSkillReady = true;
            slide.selectionRequiresOnGround = true;
            slide.movementType = AISkillDriver.MovementType.ChaseMoveTarget;

            // Chase presses no skill and has no range limit, so it applies whenever nothing above
            // does. It also sprints.
            AISkillDriver chase = AddDriver(aiMaster, "Chase", SkillSlot.None, 0f, Mathf.Infinity);
            chase.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            chase.shouldSprint = true;
        }

        /// <summary>
        /// Shared defaults for every driver: move toward and aim at the current enemy, hold the
        /// button rather than tapping it, and use full movement input.
        /// </summary>
        private static AISkillDriver AddDriver(GameObject master, string name, SkillSlot slot, float minDistance, float maxDistance)
        {
            AISkillDriver driver = master.AddComponent<AISkillDriver>();
            driver.customName = name;
            driver.skillSlot = slot;
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.aimType = AISkillDriver.AimType.AtMoveTarget;
            driver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            driver.moveInputScale = 1f;
            return driver;
        }
    }
}
