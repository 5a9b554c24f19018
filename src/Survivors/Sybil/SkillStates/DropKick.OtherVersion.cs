/*
 * An airborne kick state entered from SybilMain's jump handling. OnEnter fixes a flat direction,
 * spends an air jump and builds one overlap attack. FixedUpdate stalls for 0.08 seconds, then
 * drives the body along that direction. In order, it tries a wall kick, a kick of the thrown
 * weapon and the overlap attack, leaving on the first that succeeds. Otherwise it ends on landing
 * or after 0.4 seconds, handing the current velocity to SybilMovement's carry.
 */
using EntityStates;
using RoR2;
using SybilMod.Survivors.Sybil.Components;
using UnityEngine;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    // Mid-air Space: a committed jump-kick along the move input (aim if you're
    // standing still). Boots any enemy it meets, or the thrown weapon in flight.
    public class DropKick : BaseState
    {
        private SybilMovement movement;
        private Vector3 direction;
        private OverlapAttack attack;
        private bool kicking;

        public override void OnEnter()
        {
            base.OnEnter();
            this.movement = base.GetComponent<SybilMovement>();
            // Spends one jump; SybilMain only enters this state while jumpCount is below
            // maxJumpCount.
            base.characterMotor.jumpCount++;

            this.direction = base.inputBank.aimDirection;
            this.direction.y = 0f;
            // Any move input replaces the flattened aim direction; Normalize then gives a unit
            // direction for both the kick speed and the attack force.
            if (base.inputBank.moveVector.sqrMagnitude > 0.01f) this.direction = base.inputBank.moveVector;
            this.direction.Normalize();
            if (base.characterDirection) base.characterDirection.forward = this.direction;

            if (this.movement)
            {
                this.movement.EndWallRide();
                this.movement.StopCarry();
                this.movement.PlayAnimation("DropKick", 0.4f);
            }

            this.attack = new OverlapAttack
            {
                attacker = base.gameObject,
                inflictor = base.gameObject,
                teamIndex = base.GetTeam(),
                damage = 2.5f * this.damageStat,
                procCoefficient = 1f,
                hitEffectPrefab = SybilAssets.hitEffect,
                forceVector = this.direction * 1200f,
                hitBoxGroup = base.FindHitBoxGroup("SwordGroup"),
                isCrit = base.RollCrit(),
                impactSound = SybilAssets.hitSound.index
            };
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!base.isAuthority) return;

            // Brief stall, then the boot goes out.
            if (!this.kicking)
            {
                // Each stall tick halves horizontal speed and cancels any fall: vertical -10
                // becomes 0, vertical 8 becomes 4.
                base.characterMotor.velocity = new Vector3(
                    base.characterMotor.velocity.x * 0.5f,
                    Mathf.Max(base.characterMotor.velocity.y, 0f) * 0.5f,
                    base.characterMotor.velocity.z * 0.5f);
                if (base.fixedAge < 0.08f) return;
                // Falls through on this same tick, so the kick velocity applies at once.
                this.kicking = true;
                Util.PlaySound("Play_Sybil_AirKick", base.gameObject);
            }

            Vector3 v = this.direction * 16f;
            // Horizontal speed is fixed at 16 while the fall is capped: vertical -20 becomes -6,
            // while an upward 5 is kept.
            v.y = Mathf.Max(base.characterMotor.velocity.y, -6f);
            base.characterMotor.velocity = v;
            base.characterMotor.moveDirection = Vector3.zero;

            // If we grazed a wall, kick off it.
            if (this.movement && this.movement.FindWall(out Vector3 wall, 0.5f))
            {
                this.movement.WallKick(wall);
                this.outer.SetNextStateToMain();
                return;
            }

            if (SybilWeaponProjectile.TryKickAuthority(base.characterBody))
            {
                this.outer.SetNextStateToMain();
                return;
            }

            if (this.attack.Fire(null))
            {
                // Popped a target - bounce back off them.
                if (this.movement) this.movement.WallKick(-this.direction);
                this.outer.SetNextStateToMain();
                return;
            }

            if (base.characterMotor.isGrounded || base.fixedAge >= 0.4f)
            {
                // Landing or timing out hands the current velocity to carry so the kick's momentum
                // is kept.
                if (this.movement) this.movement.Carry(base.characterMotor.velocity, keepAccel: false);
                this.outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => EntityStates.InterruptPriority.PrioritySkill;
    }
}
