/*
 * Freezes the body in the air for 0.3 seconds, during which jump can trade the attack for a
 * backflip. After that it drives the body straight down at 50 units per second, firing one overlap
 * attack every tick. Landing, or reaching 4 seconds in the state, plays the landing effect and
 * fires a 6-unit blast at the feet. It also primes SybilMovement's high jump timer, which
 * SybilMain reads on the next grounded jump.
 */
using EntityStates;
using RoR2;
using SybilMod.Survivors.Sybil.Components;
using UnityEngine;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    // Hanging in the air: Space backflips away, otherwise it plunges for a big ground AoE.
    public class Sunsetter : BaseState
    {
        private SybilMovement movement;
        private bool plunging;
        private OverlapAttack attack;
        private HitBoxGroup hitBoxGroup;

        public override void OnEnter()
        {
            base.OnEnter();
            this.movement = base.GetComponent<SybilMovement>();
            if (this.movement)
            {
                this.movement.StopCarry();
                this.movement.EndWallRide();
                this.movement.ShowWeapon(5f);
                this.movement.PlayAnimation("DropAttack", 0f);
            }
            Util.PlaySound("Play_Sybil_Plunge", base.gameObject);

            this.hitBoxGroup = base.FindHitBoxGroup("SwordGroup");
            this.attack = new OverlapAttack
            {
                attacker = base.gameObject,
                inflictor = base.gameObject,
                teamIndex = base.GetTeam(),
                damage = 4.0f * this.damageStat,
                procCoefficient = 1f,
                hitEffectPrefab = SybilAssets.hitEffect,
                forceVector = Vector3.down * 1500f,
                hitBoxGroup = this.hitBoxGroup,
                isCrit = base.RollCrit(),
                damageType = DamageTypeCombo.GenericUtility,
                impactSound = SybilAssets.hitSound.index
            };
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!base.isAuthority) return;

            if (!this.plunging)
            {
                // Zeroed every tick of the hang, so no fall speed builds up before the plunge.
                base.characterMotor.velocity = Vector3.zero;
                base.characterMotor.moveDirection = Vector3.zero;
                // Backflip clears backflipReady, so a later Sunsetter cannot backflip until
                // something sets it again.
                if (base.inputBank.jump.justPressed && this.movement && this.movement.backflipReady)
                {
                    this.Backflip();
                    return;
                }
                // Brief hang, then auto-plunge after a few frames.
                if (base.fixedAge >= 0.3f) this.plunging = true;
                return;
            }

            // Falling
            base.characterMotor.moveDirection = Vector3.zero;
            base.characterMotor.velocity = new Vector3(0f, -50f, 0f);
            // The same OverlapAttack is fired on each tick of the fall, so the hit boxes sweep the
            // whole drop and not only the landing spot.
            this.attack.Fire(null);

            // fixedAge includes the 0.3-second hang, so the fall lasts at most 3.7 seconds, about
            // 185 units at 50 per second, before Land runs even in mid-air.
            if (base.characterMotor.isGrounded || base.fixedAge > 4f) this.Land();
        }

        private void Backflip()
        {
            this.movement.backflipReady = false;
            // Pushes 6 units per second backward from the facing, and up at 1.25 times jump power.
            Vector3 v = -base.characterDirection.forward * 6f;
            v.y = base.characterBody.jumpPower * 1.25f;
            base.characterMotor.velocity = v;
            this.movement.PlayAnimation("BackFlip", 0.7f);
            Util.PlaySound("Play_Sybil_Backflip", base.gameObject);
            this.outer.SetNextStateToMain();
        }

        private void Land()
        {
            Util.PlaySound("Play_Sybil_PlungeLand", base.gameObject);
            EffectManager.SpawnEffect(SybilAssets.plungeLandEffect, new EffectData
            {
                origin = base.characterBody.footPosition,
                scale = 6f
            }, transmit: true);

            new BlastAttack
            {
                attacker = base.gameObject,
                inflictor = base.gameObject,
                teamIndex = base.GetTeam(),
                baseDamage = 5f * this.damageStat,
                baseForce = 800f,
                bonusForce = Vector3.up * 1200f,
                position = base.characterBody.footPosition,
                radius = 6f,
                falloffModel = BlastAttack.FalloffModel.SweetSpot,
                procCoefficient = 1f,
                crit = base.RollCrit(),
                damageType = DamageTypeCombo.GenericUtility,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();

            if (this.movement)
            {
                // Primes the high jump: while highJumpTimer stays above zero, a grounded jump goes
                // to SybilMain.HighJump instead of a normal jump or a bunnyhop.
                this.movement.highJumpTimer = 0.35f;
                this.movement.ShowWeapon(0.4f);
                this.movement.PlayAnimation("HardLanding", 0.4f);
            }
            this.outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => EntityStates.InterruptPriority.PrioritySkill;
    }
}
