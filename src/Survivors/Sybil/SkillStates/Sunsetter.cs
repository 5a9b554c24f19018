/*
 * Runs a plunge from the air in three phases: hang still for plungeStartup, fall straight down at
 * plungeSpeed while an overlap attack fires every tick, then land with a blast. A jump during the
 * hang backs out with a backflip if SybilMovement.backflipReady allows it. Landing sets
 * highJumpTimer, which SybilMain reads to turn the next ground jump into a high jump.
 */
using SybilMod.Survivors.Sybil.Components;
using EntityStates;
using RoR2;
using UnityEngine;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    // The plunge, used from the air.
    public class Sunsetter : BaseState
    {
        /// <summary>
        /// Counted from entry, startup included, so after 4 seconds Land runs even if she is still
        /// in the air.
        /// </summary>
        private const float maxPlungeTime = 4.0f;

        private SybilMovement movement;
        private OverlapAttack attack;
        private bool plunging;

        public override void OnEnter()
        {
            base.OnEnter();

            movement = GetComponent<SybilMovement>();
            if (movement)
            {
                movement.StopCarry();
                movement.EndWallRide();
                movement.PlayAnimation("DropAttack", 0f);
            }
            Util.PlaySound("Play_Sybil_Plunge", gameObject);

            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = SybilStaticValues.plungeDamageCoefficient * damageStat,
                procCoefficient = 1.0f,
                hitEffectPrefab = SybilAssets.hitEffect,
                forceVector = Vector3.down * 1500.0f,
                hitBoxGroup = FindHitBoxGroup("SwordGroup"),
                isCrit = RollCrit(),
                damageType = DamageTypeCombo.GenericUtility,
                impactSound = SybilAssets.hitSound.index
            };
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!isAuthority)
            {
                return;
            }

            // Her own movement input is ignored for the whole state.
            characterMotor.moveDirection = Vector3.zero;

            if (!plunging)
            {
                // Hang still, then go. Jump can back out of the takeoff.
                characterMotor.velocity = Vector3.zero;

                // Backflip clears backflipReady, so only one backflip is possible until something
                // sets it again.
                if (inputBank.jump.justPressed && movement && movement.backflipReady)
                {
                    Backflip();
                    return;
                }

                // Turns true on the first tick at or past plungeStartup, and the fall begins on
                // the next tick.
                plunging = fixedAge >= SybilStaticValues.plungeStartup;
                return;
            }

            characterMotor.velocity = new Vector3(0f, -SybilStaticValues.plungeSpeed, 0f);
            // One OverlapAttack is reused for the whole fall.
            attack.Fire();

            if (characterMotor.isGrounded || fixedAge > maxPlungeTime)
            {
                // The timeout also goes through Land, so the blast and the high jump window happen
                // wherever she is.
                Land();
            }
        }

        // Jump during the takeoff backs out of the plunge.
        private void Backflip()
        {
            movement.backflipReady = false;
            // Backward at 6 units per second and upward at 1.25 times her jump power.
            Vector3 velocity = -characterDirection.forward * 6.0f;
            velocity.y = characterBody.jumpPower * 1.25f;
            characterMotor.velocity = velocity;
            movement.PlayAnimation("BackFlip", 0.7f);
            Util.PlaySound("Play_Sybil_Backflip", gameObject);
            outer.SetNextStateToMain();
        }

        private void Land()
        {
            Util.PlaySound("Play_Sybil_PlungeLand", gameObject);
            // Passing true sends the landing effect to other clients as well.
            EffectManager.SpawnEffect(SybilAssets.plungeLandEffect, new EffectData
            {
                origin = characterBody.footPosition,
                scale = SybilStaticValues.plungeLandRadius
            }, true);

            // SweetSpot falloff deals full damage near the center and less toward the edge, and
            // NeverHitSelf keeps the blast off her.
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                baseDamage = SybilStaticValues.plungeLandDamageCoefficient * damageStat,
                baseForce = 800.0f,
                bonusForce = Vector3.up * 1200.0f,
                position = characterBody.footPosition,
                radius = SybilStaticValues.plungeLandRadius,
                falloffModel = BlastAttack.FalloffModel.SweetSpot,
                procCoefficient = 1.0f,
                crit = RollCrit(),
                damageType = DamageTypeCombo.GenericUtility,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();

            if (movement)
            {
                // Opens the window in which her next ground jump in SybilMain becomes a high jump.
                movement.highJumpTimer = SybilStaticValues.highJumpWindow;
                movement.PlayAnimation("HardLanding", 0.4f);
            }

            outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
