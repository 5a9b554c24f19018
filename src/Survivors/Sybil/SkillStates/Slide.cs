/*
 * Runs a ground slide that never drops below its entry speed. It slowly steers toward move input,
 * eases toward 1.6 times run speed by its end, and gets brief invincibility from the server.
 * Pressing jump during the slide turns it into a long jump that keeps the slide speed. Otherwise
 * the slide ends after slideDuration.
 */
using SybilMod.Survivors.Sybil.Components;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    public class Slide : BaseState
    {
        /// <summary>
        /// Turn rate in radians per second, about 86 degrees per second.
        /// </summary>
        private const float steerRate = 1.5f;

        private SybilMovement movement;
        private Vector3 direction;
        private float speed;

        public override void OnEnter()
        {
            base.OnEnter();

            movement = GetComponent<SybilMovement>();

            direction = inputBank && inputBank.moveVector.sqrMagnitude > 0.01f
                ? inputBank.moveVector
                : characterDirection.forward;
            direction.y = 0;
            direction.Normalize();

            Vector3 horizontal = characterMotor.velocity;
            horizontal.y = 0;
            // Entering faster than slideSpeed keeps the faster speed.
            speed = Mathf.Max(SybilStaticValues.slideSpeed, horizontal.magnitude);

            if (characterDirection)
            {
                characterDirection.forward = direction;
            }

            if (movement)
            {
                movement.StopCarry();
                movement.PlayAnimation("Slide", 0f);
            }
            Util.PlaySound("Play_Sybil_Slide", gameObject);

            if (NetworkServer.active)
            {
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, SybilStaticValues.slideInvincibility);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!isAuthority)
            {
                return;
            }

            if (inputBank && inputBank.moveVector.sqrMagnitude > 0.01f)
            {
                Vector3 target = new Vector3(inputBank.moveVector.x, 0f, inputBank.moveVector.z).normalized;
                // RotateTowards turns at most steerRate times the tick length toward the input, so
                // the slide curves instead of snapping.
                direction = Vector3.RotateTowards(direction, target, steerRate * Time.fixedDeltaTime, 0f);
            }

            float progress = fixedAge / SybilStaticValues.slideDuration;
            // Cubic easing holds the entry speed for most of the slide. At half progress t is
            // 0.125, so speed has moved only an eighth of the way toward 1.6 times move speed.
            // Lerp clamps t at 1 past the end.
            float targetSpeed = Mathf.Lerp(speed, characterBody.moveSpeed * 1.6f, progress * progress * progress);

            Vector3 velocity = direction * targetSpeed;
            // Vertical velocity is left as it was, so only the horizontal motion is driven.
            velocity.y = characterMotor.velocity.y;
            characterMotor.velocity = velocity;
            characterMotor.moveDirection = Vector3.zero;
            if (characterDirection)
            {
                characterDirection.forward = direction;
            }

            if (inputBank.jump.justPressed)
            {
                LongJump(targetSpeed);
                return;
            }

            if (fixedAge >= SybilStaticValues.slideDuration)
            {
                outer.SetNextStateToMain();
            }
        }

        // Jumping out of a slide converts ground speed into horizontal distance instead of height.
        private void LongJump(float slideSpeed)
        {
            // The long jump is never slower than longJumpSpeed but keeps any faster slide speed.
            Vector3 velocity = direction * Mathf.Max(SybilStaticValues.longJumpSpeed, slideSpeed);
            velocity.y = characterBody.jumpPower * SybilStaticValues.longJumpUp;
            // Without ForceUnground the motor would keep her grounded on this tick, and the upward
            // velocity would be lost.
            characterMotor.Motor.ForceUnground();
            characterMotor.velocity = velocity;
            // Counts at least one jump as used, so the long jump stands in for the ground jump and
            // only air jumps remain.
            characterMotor.jumpCount = Mathf.Max(characterMotor.jumpCount, 1);

            if (movement)
            {
                movement.Carry(velocity, true);
                movement.PlayAnimation("LongJump", 0.8f);
            }
            Util.PlaySound("Play_Sybil_LongJump", gameObject);

            outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // Only a grounded exit stops the full-body animation, so a long jump or a slide off an
            // edge keeps its own animation.
            if (movement && characterMotor.isGrounded)
            {
                movement.StopFullBodyAnimation();
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
