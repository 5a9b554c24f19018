/*
 * Builds the AI master for this survivor by cloning a blank master for the body and adding five
 * skill drivers. BaseAI checks its drivers in the order they were added and runs the first whose
 * conditions match. The list therefore runs from the melee swing, through the ranged throw, the
 * dash and the special, down to a plain chase that matches at any distance. The distance bands are
 * tuned against each other, so changing one driver's band changes when the later drivers can ever
 * be reached.
 */
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using SybilMod.Modules;
using SybilMod.Survivors.Sybil;
using SybilMod.Survivors.Sybil.Components;

namespace SybilMod.Survivors.Sybil
{
    public static class SybilAI
    {
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            GameObject masterPrefab = Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);
            // The blank master already carries a BaseAI; only its aim smoothing is changed here,
            // with a short damp time and a high turn speed cap.
            BaseAI baseAI = masterPrefab.GetComponent<BaseAI>();
            baseAI.aimVectorDampTime = 0.1f;
            baseAI.aimVectorMaxSpeed = 360f;

            // This driver is checked first and has requireSkillReady off, so it wins every check
            // where the enemy is within 8 units, and no later driver is picked at close range.
            AISkillDriver primaryDriver = masterPrefab.AddComponent<AISkillDriver>();
            primaryDriver.customName = "Use Primary Swing";
            primaryDriver.skillSlot = RoR2.SkillSlot.Primary;
            primaryDriver.requiredSkill = null;
            primaryDriver.requireSkillReady = false;
            primaryDriver.requireEquipmentReady = false;
            // Infinite bounds on both sides switch off health gating for both the user and the
            // target.
            primaryDriver.minUserHealthFraction = Mathf.NegativeInfinity;
            primaryDriver.maxUserHealthFraction = Mathf.Infinity;
            primaryDriver.minTargetHealthFraction = Mathf.NegativeInfinity;
            primaryDriver.maxTargetHealthFraction = Mathf.Infinity;
            primaryDriver.minDistance = 0f;
            primaryDriver.maxDistance = 8f;
            primaryDriver.selectionRequiresTargetLoS = false;
            primaryDriver.selectionRequiresOnGround = false;
            primaryDriver.selectionRequiresAimTarget = false;
            // -1 leaves the selection count unlimited.
            primaryDriver.maxTimesSelected = -1;
            primaryDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            primaryDriver.activationRequiresTargetLoS = false;
            primaryDriver.activationRequiresAimTargetLoS = false;
            primaryDriver.activationRequiresAimConfirmation = false;
            primaryDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            primaryDriver.moveInputScale = 1f;
            primaryDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            primaryDriver.ignoreNodeGraph = false;
            primaryDriver.shouldSprint = false;
            primaryDriver.shouldFireEquipment = false;
            primaryDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            primaryDriver.driverUpdateTimerOverride = -1f;
            primaryDriver.resetCurrentEnemyOnNextDriverSelection = false;
            primaryDriver.noRepeat = false;
            primaryDriver.nextHighPriorityOverride = null;

            // Unlike the primary, this driver and the ones after it leave the health fractions and
            // several other fields at their component defaults.
            AISkillDriver secondaryDriver = masterPrefab.AddComponent<AISkillDriver>();
            secondaryDriver.customName = "Use Secondary First Bomb";
            secondaryDriver.skillSlot = RoR2.SkillSlot.Secondary;
            // While the secondary is on cooldown this driver is skipped, which is the only way the
            // utility and special below get picked.
            secondaryDriver.requireSkillReady = true;
            // The throw starts past melee range, where the primary does not match first.
            secondaryDriver.minDistance = 8f;
            // At exactly 8 units the primary still wins because it is checked first, so the throw
            // effectively covers from just past 8 up to 40.
            secondaryDriver.maxDistance = 40f;
            secondaryDriver.selectionRequiresTargetLoS = false;
            secondaryDriver.selectionRequiresOnGround = false;
            secondaryDriver.selectionRequiresAimTarget = false;
            secondaryDriver.maxTimesSelected = -1;
            secondaryDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            secondaryDriver.activationRequiresTargetLoS = false;
            secondaryDriver.activationRequiresAimTargetLoS = false;
            // The bomb is only released once the aim has lined up on the target, not while the AI
            // is still turning.
            secondaryDriver.activationRequiresAimConfirmation = true;
            secondaryDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            secondaryDriver.moveInputScale = 1f;
            secondaryDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            secondaryDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            // Reached only when the enemy is 8 to 20 units away and the secondary is not ready,
            // because the secondary's band covers this whole range.
            AISkillDriver utilityDriver = masterPrefab.AddComponent<AISkillDriver>();
            utilityDriver.customName = "Use Utility Bomb Dash";
            utilityDriver.skillSlot = RoR2.SkillSlot.Utility;
            utilityDriver.requireSkillReady = true;
            utilityDriver.minDistance = 8f;
            utilityDriver.maxDistance = 20f;
            // Unlike the other drivers, this one needs line of sight to the target before it can
            // be picked.
            utilityDriver.selectionRequiresTargetLoS = true;
            utilityDriver.selectionRequiresOnGround = false;
            utilityDriver.selectionRequiresAimTarget = false;
            utilityDriver.maxTimesSelected = -1;
            utilityDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            utilityDriver.activationRequiresTargetLoS = false;
            utilityDriver.activationRequiresAimTargetLoS = false;
            utilityDriver.activationRequiresAimConfirmation = false;
            // Strafes around the enemy during the dash instead of closing in.
            utilityDriver.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            utilityDriver.moveInputScale = 1f;
            utilityDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            utilityDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            // The primary shadows this 0 to 20 band below 8 units. In practice it fires between 8
            // and 20 units, and only when both the secondary and the utility fail their checks.
            AISkillDriver specialDriver = masterPrefab.AddComponent<AISkillDriver>();
            specialDriver.customName = "Use Special Sheer Heart Attack";
            specialDriver.skillSlot = RoR2.SkillSlot.Special;
            specialDriver.requireSkillReady = true;
            specialDriver.minDistance = 0f;
            specialDriver.maxDistance = 20f;
            specialDriver.selectionRequiresTargetLoS = false;
            specialDriver.selectionRequiresOnGround = false;
            specialDriver.selectionRequiresAimTarget = false;
            specialDriver.maxTimesSelected = -1;
            specialDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            specialDriver.activationRequiresTargetLoS = false;
            specialDriver.activationRequiresAimTargetLoS = false;
            specialDriver.activationRequiresAimConfirmation = false;
            specialDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            specialDriver.moveInputScale = 1f;
            specialDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            specialDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            // Fallback with no skill slot and an unbounded range. When nothing above matches, for
            // instance beyond 40 units, or between 20 and 40 with the secondary on cooldown, the
            // AI just runs at the enemy.
            AISkillDriver chaseDriver = masterPrefab.AddComponent<AISkillDriver>();
            chaseDriver.customName = "Chase";
            chaseDriver.skillSlot = RoR2.SkillSlot.None;
            chaseDriver.requireSkillReady = false;
            chaseDriver.minDistance = 0f;
            chaseDriver.maxDistance = Mathf.Infinity;
            chaseDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            chaseDriver.activationRequiresTargetLoS = false;
            chaseDriver.activationRequiresAimTargetLoS = false;
            chaseDriver.activationRequiresAimConfirmation = false;
            chaseDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            chaseDriver.moveInputScale = 1f;
            chaseDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            chaseDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
        }
    }
}
