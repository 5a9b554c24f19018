/*
 * Acts as her main state and changes only jump handling. On the ground she does a high jump if the
 * window is open, or else the normal jump plus a bunnyhop when her carried speed beats her move
 * speed. In the air she wall kicks off a ridden or nearby wall, or else starts DropKick if jumps
 * remain. An air jump never runs the base jump.
 */
using SybilMod.Survivors.Sybil.Components;
using EntityStates;
using RoR2;
using UnityEngine;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    public class SybilMain : GenericCharacterMain
    {
        private SybilMovement movement;

        public override void OnEnter()
        {
            base.OnEnter();

            movement = GetComponent<SybilMovement>();
        }

        // The ground jump feeds carried speed back into her, and an armed high jump takes priority.
        public override void ProcessJump()
        {
            if (!jumpInputReceived || !movement || !characterMotor || !characterBody)
            {
                // The base handling runs when there is no jump this tick or a needed component is
                // missing.
                base.ProcessJump();
                return;
            }

            if (characterMotor.isGrounded)
            {
                GroundJump();
                return;
            }

            AirJump();
        }

        private void GroundJump()
        {
            if (movement.highJumpTimer > 0f)
            {
                HighJump();
                return;
            }

            bool fast = movement.carrySpeed > characterBody.moveSpeed;
            // Captured before base.ProcessJump because the base jump rewrites the velocity.
            Vector3 velocity = characterMotor.velocity;

            // Run the normal jump in full.
            base.ProcessJump();

            if (!fast)
            {
                Util.PlaySound("Play_Sybil_Jump", gameObject);
                return;
            }

            velocity.y = 0f;
            // Example: a horizontal speed of 20 with a boost of 1.2 and a cap of 22 gives min(24,
            // 22) = 22. Direction is kept, and the vertical speed comes from the base jump.
            float speed = Mathf.Min(velocity.magnitude * SybilStaticValues.bunnyhopBoost, SybilStaticValues.bunnyhopCap);
            Vector3 bunny = velocity.normalized * speed;
            bunny.y = characterMotor.velocity.y;
            characterMotor.velocity = bunny;
            movement.Carry(bunny, false);
            movement.PlayAnimation("Bunnyhop", 0.4f);
            Util.PlaySound("Play_Sybil_Bunnyhop", gameObject);
        }

        private void AirJump()
        {
            // A wall being ridden lets go into the wall kick.
            if (movement.wallRiding)
            {
                movement.WallKick(movement.WallNormal);
                return;
            }

            // Jumping next to a wall is a wall kick.
            if (movement.FindWall(out Vector3 normal, SybilStaticValues.wallKickReach))
            {
                movement.WallKick(normal);
                return;
            }

            // With no jumps left, the press does nothing.
            if (characterMotor.jumpCount < characterBody.maxJumpCount)
            {
                outer.SetNextState(new DropKick());
            }
        }

        // The queued high jump after landing from a plunge.
        private void HighJump()
        {
            // Cleared first so one landing gives only one high jump.
            movement.highJumpTimer = 0f;
            // Horizontal speed is 60% of move speed along her steering input, and height comes
            // from jumpPower times highJumpPower.
            Vector3 velocity = characterMotor.moveDirection * characterBody.moveSpeed * 0.6f;
            velocity.y = characterBody.jumpPower * SybilStaticValues.highJumpPower;
            characterMotor.Motor.ForceUnground();
            characterMotor.velocity = velocity;
            movement.StopCarry();
            movement.PlayAnimation("HighJump", 0.7f);
            Util.PlaySound("Play_Sybil_HighJump", gameObject);
        }
    }
}
