/*
 * A ground slide that starts at the body's current horizontal speed or 23, whichever is higher.
 * Over 0.95 seconds it eases toward 1.6 times move speed while steering slowly toward move input.
 * Pressing jump turns it into a long jump. The long jump hands its velocity to SybilMovement's
 * carry with keepAccel set, so the slide's speed outlives the state.
 */
using EntityStates;
using KinematicCharacterController;
using RoR2;
using SybilMod.Survivors.Sybil.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    // Bonk-style slide. Pressing Space becomes a long jump carrying your momentum.
    public class Slide : BaseState
    {
        private SybilMovement movement;
        private Vector3 direction;
        private float speed;

        public override void OnEnter()
        {
            base.OnEnter();
            this.movement = base.GetComponent<SybilMovement>();
            this.direction = base.inputBank && base.inputBank.moveVector.sqrMagnitude > 0.01f
                ? base.inputBank.moveVector
                : base.characterDirection.forward;
            this.direction.y = 0f;
            this.direction.Normalize();

            Vector3 v = base.characterMotor.velocity;
            v.y = 0f;
            // Entry speed has a floor: entering at 30 keeps 30, entering at 10 starts at 23.
            this.speed = Mathf.Max(23f, v.magnitude);

            if (base.characterDirection) base.characterDirection.forward = this.direction;
            if (this.movement)
            {
                this.movement.StopCarry();
                this.movement.PlayAnimation("Slide", 0f);
            }
            Util.PlaySound("Play_Sybil_Slide", base.gameObject);

            // Small hidden-invince window so you pass cleanly under enemy hitboxes.
            if (NetworkServer.active) base.characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.12f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!base.isAuthority) return;

            float t = base.fixedAge / 0.95f;

            // Steer the slide gently toward where the player is holding.
            if (base.inputBank && base.inputBank.moveVector.sqrMagnitude > 0.01f)
                this.direction = Vector3.RotateTowards(this.direction,
                    new Vector3(base.inputBank.moveVector.x, 0f, base.inputBank.moveVector.z).normalized,
                    1.5f * Time.fixedDeltaTime, 0f);

            // The cubic ease holds entry speed through most of the slide. With speed 23 and move
            // speed 7 the end target is 11.2, and at t = 0.5 the target is only one eighth of the
            // way there, about 21.5.
            float target = Mathf.Lerp(this.speed, base.characterBody.moveSpeed * 1.6f, t * t * t);
            base.characterMotor.moveDirection = Vector3.zero;
            Vector3 v = this.direction * target;
            // Vertical velocity is left to the motor so gravity still acts during the slide.
            v.y = base.characterMotor.velocity.y;
            base.characterMotor.velocity = v;
            if (base.characterDirection) base.characterDirection.forward = this.direction;

            if (base.inputBank.jump.justPressed)
            {
                LongJump(target);
                return;
            }
            if (base.fixedAge >= 0.95f) this.outer.SetNextStateToMain();
        }

        private void LongJump(float slideSpeed)
        {
            // The long jump keeps at least 22 horizontal speed, or the slide's current target if
            // that is higher.
            Vector3 v = this.direction * Mathf.Max(22f, slideSpeed);
            v.y = base.characterBody.jumpPower * 0.65f;
            // Ungrounding first stops the motor from snapping back onto the ground on the next
            // update.
            base.characterMotor.Motor.ForceUnground(0.1f);
            base.characterMotor.velocity = v;
            // Marks the ground jump as used without lowering a higher count.
            base.characterMotor.jumpCount = Mathf.Max(base.characterMotor.jumpCount, 1);
            if (this.movement)
            {
                this.movement.Carry(v, keepAccel: true);
                this.movement.PlayAnimation("LongJump", 0.8f);
            }
            Util.PlaySound("Play_Sybil_LongJump", base.gameObject);
            this.outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // Clear the slide pose if we end early (e.g. went airborne off a ledge).
            if (this.movement && base.fixedAge < 1.95f && base.characterMotor.isGrounded)
                this.movement.StopFullBodyAnimation();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => EntityStates.InterruptPriority.PrioritySkill;
    }
}
