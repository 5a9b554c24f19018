/*
 * Drives the air jump: it spends a jump, holds her briefly, then drives her flat along the aimed
 * or steered direction with a hitbox attack. On each authority tick after the windup it checks, in
 * this order, for a wall, for the thrown weapon, for an enemy hit, and for landing or timeout, and
 * the first one found ends the state. A wall or enemy hit bounces her through
 * SybilMovement.WallKick. Landing or timing out passes her velocity to Carry.
 */
using SybilMod.Survivors.Sybil.Components;
using EntityStates;
using RoR2;
using UnityEngine;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    // The air jump: a drop kick that bounces off walls and enemies.
    public class DropKick : BaseState
    {
        private SybilMovement movement;
        private OverlapAttack attack;
        private Vector3 direction;
        private bool kicking;

        public override void OnEnter()
        {
            base.OnEnter();

            movement = GetComponent<SybilMovement>();
            // This uses up an air jump; SybilMain compares jumpCount with maxJumpCount before it
            // enters this state.
            characterMotor.jumpCount++;

            direction = inputBank.aimDirection;
            direction.y = 0;
            // While the move stick is held, move input overrides the flattened aim direction.
            if (inputBank.moveVector.sqrMagnitude > 0.01f)
            {
                direction = inputBank.moveVector;
            }
            direction.Normalize();

            if (characterDirection)
            {
                characterDirection.forward = direction;
            }

            if (movement)
            {
                movement.EndWallRide();
                movement.StopCarry();
                movement.PlayAnimation("DropKick", 0.4f);
            }

            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = SybilStaticValues.dropKickDamageCoefficient * damageStat,
                procCoefficient = 1.0f,
                hitEffectPrefab = SybilAssets.hitEffect,
                forceVector = direction * 1200.0f,
                hitBoxGroup = FindHitBoxGroup("SwordGroup"),
                isCrit = RollCrit(),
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

            if (!kicking)
            {
                // Slow the takeoff, then kick.
                Vector3 velocity = characterMotor.velocity;
                // Each windup tick halves horizontal and upward speed and cancels any fall. A rise
                // of 10 becomes 5, and a fall of -8 becomes 0.
                characterMotor.velocity = new Vector3(velocity.x * 0.5f, Mathf.Max(velocity.y, 0f) * 0.5f, velocity.z * 0.5f);

                if (fixedAge < SybilStaticValues.dropKickWindup)
                {
                    return;
                }

                kicking = true;
                Util.PlaySound("Play_Sybil_AirKick", gameObject);
            }

            Vector3 v = direction * SybilStaticValues.dropKickSpeed;
            // Upward speed carries over, but falling is capped at 6 units per second, so the kick
            // stays nearly level.
            v.y = Mathf.Max(characterMotor.velocity.y, -6f);
            characterMotor.velocity = v;
            characterMotor.moveDirection = Vector3.zero;

            // Because of the order, a wall within 0.5 wins over kicking the weapon or an enemy in
            // the same tick.
            if (movement && movement.FindWall(out Vector3 wall, 0.5f))
            {
                movement.WallKick(wall);
                outer.SetNextStateToMain();
                return;
            }

            // Kicking the thrown weapon sends it at the marked enemy.
            if (SybilWeaponProjectile.TryKickAuthority(characterBody))
            {
                outer.SetNextStateToMain();
                return;
            }

            // Fire returns true on a tick in which it hit something.
            if (attack.Fire())
            {
                // Bounce back off whatever she hit.
                if (movement)
                {
                    // Kicking off -direction sends her back the way she came.
                    movement.WallKick(-direction);
                }
                outer.SetNextStateToMain();
                return;
            }

            // Ending without a hit hands her current velocity to Carry rather than dropping it.
            if (characterMotor.isGrounded || fixedAge >= SybilStaticValues.dropKickDuration)
            {
                if (movement)
                {
                    movement.Carry(characterMotor.velocity, false);
                }
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
