/*
 * Replaces the main state's jump handling with Sybil's movement options and otherwise defers to
 * GenericCharacterMain. On the ground, a jump becomes a high jump when a plunge landing primed
 * one, a speed-keeping bunnyhop when SybilMovement carries more speed than move speed, or else a
 * plain jump. In the air, it kicks off a wall being ridden or one found within 0.9 units, or else
 * enters DropKick while jumps remain.
 */
using EntityStates;
using KinematicCharacterController;
using RoR2;
using SybilMod.Survivors.Sybil.Components;
using UnityEngine;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    public class SybilMain : GenericCharacterMain
    {
        private SybilMovement movement;

        public override void OnEnter()
        {
            base.OnEnter();
            this.movement = base.GetComponent<SybilMovement>();
        }

        public override void ProcessJump()
        {
            // Without a jump press or any of the needed components, the base handling runs
            // unchanged.
            if (!this.jumpInputReceived || !this.movement || !base.characterMotor || !base.characterBody)
            {
                base.ProcessJump();
                return;
            }

            if (base.characterMotor.isGrounded)
            {
                // A high jump primed by a plunge landing takes priority over bunnyhop.
                if (this.movement.highJumpTimer > 0f)
                {
                    this.HighJump();
                    return;
                }

                // Carrying speed from a slide/dreamcut/kick = bonk bunnyhop.
                bool hot = this.movement.carrySpeed > base.characterBody.moveSpeed;
                // Velocity is read before base.ProcessJump sets the jump's velocity, so the
                // bunnyhop scales the pre-jump run speed.
                Vector3 horiz = base.characterMotor.velocity;
                base.ProcessJump();

                if (hot)
                {
                    horiz.y = 0f;
                    // The bunnyhop gains 12 percent, capped at 34: 25 becomes 28, while 32 becomes
                    // 34 rather than 35.84.
                    float cap = Mathf.Min(horiz.magnitude * 1.12f, 34f);
                    Vector3 v = horiz.normalized * cap;
                    // Keeps the vertical speed that base.ProcessJump just gave.
                    v.y = base.characterMotor.velocity.y;
                    base.characterMotor.velocity = v;
                    this.movement.Carry(v, keepAccel: false);
                    this.movement.PlayAnimation("Bunnyhop", 0.4f);
                    Util.PlaySound("Play_Sybil_Bunnyhop", base.gameObject);
                }
                else
                {
                    Util.PlaySound("Play_Sybil_Jump", base.gameObject);
                }
            }
            else if (this.movement.wallRiding)
            {
                this.movement.WallKick(this.movement.WallNormal);
            }
            else if (this.movement.FindWall(out Vector3 wall, 0.9f))
            {
                this.movement.WallKick(wall);
            }
            else if (base.characterMotor.jumpCount < base.characterBody.maxJumpCount)
            {
                // Airborne: Space kicks. If you're right next to something it boots it.
                this.outer.SetNextState(new DropKick());
            }
        }

        /// <summary>
        /// Kicks along move input, else along the current horizontal heading, else straight up, at
        /// no less than move speed and with 0.8 times jump power upward.
        /// </summary>
        private void AirKick()
        {
            this.movement.EndWallRide();

            Vector3 horiz = base.characterMotor.velocity;
            horiz.y = 0f;
            Vector3 input = base.characterMotor.moveDirection;
            input.y = 0f;

            // Kick in the direction you're heading/aiming and carry the glide.
            float speed = Mathf.Max(horiz.magnitude, base.characterBody.moveSpeed);
            Vector3 kick = (input.sqrMagnitude > 0.01f ? input.normalized
                          : horiz.sqrMagnitude > 0.01f ? horiz.normalized
                          : Vector3.zero) * speed;
            kick.y = base.characterBody.jumpPower * 0.8f;

            base.characterMotor.Motor.ForceUnground(0.1f);
            base.characterMotor.velocity = kick;
            base.characterMotor.jumpCount++;
            // Carry only starts when the kick is more than 0.5 above move speed, so a kick at
            // plain speed leaves no carried momentum.
            if (speed > base.characterBody.moveSpeed + 0.5f) this.movement.Carry(kick, keepAccel: false);

            this.movement.PlayAnimation("AirKick", 0.45f);
            Util.PlaySound("Play_Sybil_AirKick", base.gameObject);
            EffectManager.SpawnEffect(
                LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/CharacterLandImpact"),
                new EffectData { origin = base.characterBody.footPosition, scale = base.characterBody.radius },
                transmit: true);
        }

        private void HighJump()
        {
            this.movement.highJumpTimer = 0f;
            // The horizontal part is 0.6 of move speed along the current move direction; StopCarry
            // below drops any bunnyhop momentum.
            Vector3 v = base.characterMotor.moveDirection * base.characterBody.moveSpeed * 0.6f;
            v.y = base.characterBody.jumpPower * 1.42f;
            base.characterMotor.Motor.ForceUnground(0.1f);
            base.characterMotor.velocity = v;
            this.movement.StopCarry();
            this.movement.PlayAnimation("HighJump", 0.7f);
            Util.PlaySound("Play_Sybil_HighJump", base.gameObject);
        }
    }
}
