/*
 * Drives a running Host frame by frame to check her movement. The ground jump, drop kick, wall
 * kick and wall ride are covered, along with slide, long jump, bunnyhop, carried speed, the
 * Sunsetter hang and plunge, high jump and backflip. Tests press inputs with Host.Tap and advance
 * time with Engine.Step, then read the Body machine's state, the motor's velocity, jump count and
 * air control, fields on host.Movement and the sounds played. Asserts right after a Tap, with no
 * step, already see the press applied, as with the 17 upward speed after the first jump. Most
 * expected numbers derive from the base jump power 17 and move speed 6.6.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace SybilMod.Tests
{
    public class RunTests
    {
        /// <summary>
        /// Names the Body machine's current state by its type name.
        /// </summary>
        private static string State(Host host) => host.Machine("Body").state.GetType().Name;

        // In the air, jumped from the ground, at the top of the jump.
        private static void JumpUp(Host host)
        {
            Host.Tap(ref host.Input.jump);
            Engine.Step(0.4f);
        }

        [Fact]
        public void GroundJumpAirKickAndLanding()
        {
            using Host host = new Host().Run();

            Host.Tap(ref host.Input.jump);
            // The ground jump launches at the body's jump power of 17 and uses one jump.
            Assert.Equal(17f, host.Motor.velocity.y, 3);
            Assert.Equal(1, host.Motor.jumpCount);
            Assert.Contains("Play_Sybil_Jump", host.Sounds);

            // Away from walls an air jump is a drop kick along the aim: one jump used, a short
            // windup, then 16/s.
            Engine.Step(0.4f);
            host.Input.aimDirection = Vector3.right;
            Host.Tap(ref host.Input.jump);
            Engine.Step();
            Assert.Equal("DropKick", State(host));
            Assert.Equal(2, host.Motor.jumpCount);
            // On the first frame of the windup her horizontal speed is still under 5.
            Assert.True(Host.Flat(host.Motor.velocity) < 5f);
            Engine.Step(0.08f);
            // 0.08 s later the kick moves at 16/s along the +x aim, checked to one decimal.
            Assert.Equal(16f, host.Motor.velocity.x, 1);
            Assert.Contains("Play_Sybil_AirKick", host.Sounds);

            Engine.Step(2f);
            // Landing resets the jump count to 0, and the last sound played is the landing.
            Assert.True(host.Motor.isGrounded);
            Assert.Equal(0, host.Motor.jumpCount);
            Assert.Equal("Play_Sybil_Land", host.Sounds.Last());

            // Aimed straight down with no move input the kick has no horizontal speed, so its
            // landing carries nothing and air steering stays.
            host.Input.aimDirection = Vector3.down;
            JumpUp(host);
            Host.Tap(ref host.Input.jump);
            Engine.Step(2f);
            Assert.True(host.Motor.isGrounded);
            // 0.25 is the air control with no carry active; CarriedSpeedBleedsToMoveSpeedAndSteers
            // checks the same value.
            Assert.Equal(0.25f, host.Motor.airControl);
        }

        [Fact]
        public void DropKicksStopAtTheJumpCount()
        {
            using Host host = new Host().Run();
            JumpUp(host);
            // Lifted 100 units so she cannot land during the six kicks.
            host.sybil.transform.position += Vector3.up * 100f;
            for (int kick = 0; kick < 6; kick++)
            {
                Host.Tap(ref host.Input.jump);
                Engine.Step(0.5f);
            }

            // Six taps, but the count stops at the body's 5 jumps. One ground jump plus four kicks
            // gives 5, which matches four kick sounds, and the last two taps do nothing.
            Assert.Equal(5, host.Motor.jumpCount);
            Assert.Equal(4, host.Sounds.Count(s => s == "Play_Sybil_AirKick"));
        }

        // Up in the air, aiming at a wall whose face is half a unit short of x.
        private static Host JumpAtWall(float x)
        {
            Host host = new Host().Run();
            // The box is 1 wide and centered on x, so its face is at x − 0.5. For 1.5 the face is
            // at 1, close enough for an air jump, and for 4 it is at 3.5, reached only by the drop
            // kick.
            Game.AddWorldBox(new Vector3(x, 5f, 0f), new Vector3(1f, 10f, 40f));
            JumpUp(host);
            host.Input.aimDirection = Vector3.right;
            return host;
        }

        [Fact]
        public void AirJumpNextToAWallKicksOffIt()
        {
            using Host host = JumpAtWall(1.5f);

            Host.Tap(ref host.Input.jump);

            Assert.Contains("Play_Sybil_WallKick", host.Sounds);
            // A wall kick instead of a drop kick: upward at 18, pushed back along −x faster than
            // 7, and never leaving SybilMain.
            Assert.Equal(18f, host.Motor.velocity.y, 1);
            Assert.True(host.Motor.velocity.x < -7f);
            Assert.Equal("SybilMain", State(host));
        }

        [Fact]
        public void DropKickIntoAWallKicksOffIt()
        {
            using Host host = JumpAtWall(4f);

            Host.Tap(ref host.Input.jump);
            // The kick carries her into the face at 3.5 within 0.3 s, then she kicks off back
            // along −x.
            Engine.Step(0.3f);

            Assert.Contains("Play_Sybil_WallKick", host.Sounds);
            Assert.True(host.Motor.velocity.x < 0f);
            Assert.Equal("SybilMain", State(host));
        }

        [Fact]
        public void SprintAlongAWallRidesItThenJumpKicksOff()
        {
            using Host host = new Host();
            host.Run();
            // A wall 400 long along z beside her path, so sprinting forward runs parallel to it.
            Game.AddWorldBox(new Vector3(1.5f, 5f, 0f), new Vector3(1f, 10f, 400f));
            host.Input.moveVector = Vector3.forward;
            host.Input.sprint.PushState(true);
            Engine.Step(0.5f);
            JumpUp(host);
            Engine.Step(0.3f);

            Assert.True((bool)host.Movement.wallRiding);
            // Starting a ride takes one from the six she gets on landing, leaving 5; she rides
            // along the wall at 12/s.
            Assert.Equal(5, (int)host.Movement.wallRidesLeft);
            Assert.Equal(12f, host.Motor.velocity.z, 1);
            Assert.Contains("Play_Sybil_WallRide", host.Sounds);

            Host.Tap(ref host.Input.jump);
            // Jumping mid-ride ends the ride and kicks her away from the wall, along −x.
            Assert.False((bool)host.Movement.wallRiding);
            Assert.True(host.Motor.velocity.x < 0f);
            Assert.Contains("Play_Sybil_WallKick", host.Sounds);
        }

        [Fact]
        public void WallRidesEndAfterTheirTimeAndRunOutUntilLanding()
        {
            using Host host = new Host();
            host.Run();
            Game.AddWorldBox(new Vector3(1.5f, 50f, 0f), new Vector3(1f, 100f, 4000f));
            host.Input.moveVector = Vector3.forward;
            host.Input.sprint.PushState(true);
            Engine.Step(0.5f);
            JumpUp(host);
            // Speed along the wall is set to 12 and she is lifted 60 so no ride ends by landing.
            host.Motor.velocity = new Vector3(0f, 0f, 12f);
            host.sybil.transform.position += Vector3.up * 60f;

            // Each ride lasts 0.8 s; the next starts at once while sprint is held.
            Engine.Step(0.85f);
            // The count drops when a ride starts. After 0.85 s the first 0.8 s ride has ended and
            // the second has begun, leaving 4.
            Assert.Equal(4, (int)host.Movement.wallRidesLeft);
            // Four more rides start 0.8 s apart, leaving 0. The sixth ends at 4.8 s after the
            // first began, before 5.1 s, so she is no longer riding.
            Engine.Step(0.85f * 5f);
            Assert.Equal(0, (int)host.Movement.wallRidesLeft);
            Assert.False((bool)host.Movement.wallRiding);

            Engine.Step(6f);
            Assert.True(host.Motor.isGrounded);
            // Landing refills the rides to 6.
            Assert.Equal(6, (int)host.Movement.wallRidesLeft);
        }

        [Fact]
        public void SlideThenLongJumpCarriesSpeed()
        {
            using Host host = new Host().Run();
            host.Input.moveVector = Vector3.forward;

            Host.Tap(ref host.Input.skill3);
            Engine.Step();
            Assert.Equal("Slide", State(host));
            Assert.Contains("Play_Sybil_Slide", host.Sounds);
            // The slide starts at 23/s along her move direction.
            Assert.Equal(23f, host.Motor.velocity.z, 1);

            // Steering turns at most 1.5 rad/s.
            host.Input.moveVector = Vector3.right;
            Engine.Step(0.2f);
            Vector3 flat = new Vector3(host.Motor.velocity.x, 0f, host.Motor.velocity.z);
            // 0.2 s at 1.5 rad/s turns 0.3 rad, about 17.2°, inside 15–19°.
            Assert.InRange(Vector3.Angle(Vector3.forward, flat), 15f, 19f);

            Host.Tap(ref host.Input.jump);
            Assert.Equal("SybilMain", State(host));
            Assert.Contains("Play_Sybil_LongJump", host.Sounds);
            // The long jump rises at 17 × 0.65 = 11.05, keeps at least 22 of the slide's flat
            // speed and uses one jump.
            Assert.Equal(17f * 0.65f, host.Motor.velocity.y, 1);
            Assert.True(Host.Flat(host.Motor.velocity) >= 22f);
            Assert.Equal(1, host.Motor.jumpCount);

            // Carried: the speed bleeds at 1.5/s instead of the air control's pull.
            Engine.Step(0.3f);
            // 0.3 s of bleed at 1.5/s takes off about 0.45, so the flat speed lands in 21.4–22.6.
            Assert.InRange(Host.Flat(host.Motor.velocity), 21.4f, 22.6f);
        }

        [Fact]
        public void SlideEasesToMoveSpeedAndEnds()
        {
            using Host host = new Host().Run();
            Host.Tap(ref host.Input.skill3);
            Engine.Step(0.94f);

            // After 0.94 s the slide has eased to 6.6 × 1.6 = 10.56, checked to 0 decimals; 0.05 s
            // later it has ended.
            Assert.Equal(6.6f * 1.6f, Host.Flat(host.Motor.velocity), 0);
            Engine.Step(0.05f);
            Assert.Equal("SybilMain", State(host));
        }

        [Fact]
        public void LongJumpLandingThenJumpIsABunnyhopUpToTheCap()
        {
            using Host host = new Host().Run();
            host.Input.moveVector = Vector3.forward;
            Host.Tap(ref host.Input.skill3);
            Engine.Step();
            Host.Tap(ref host.Input.jump);
            Engine.Step();
            // Steps until the long jump lands; the jump below must come on the landed frame.
            while (!host.Motor.isGrounded)
            {
                Engine.Step();
            }
            float before = Host.Flat(host.Motor.velocity);

            Host.Tap(ref host.Input.jump);
            Assert.Contains("Play_Sybil_Bunnyhop", host.Sounds);
            // 12% more than the speed left after one landed step's friction: faster than landing.
            Assert.InRange(Host.Flat(host.Motor.velocity), before + 1f, before * 1.12f);
            // The bunnyhop adds only flat speed; it rises at the plain 17.
            Assert.Equal(17f, host.Motor.velocity.y, 1);

            // Carried at 36, the next hop would pass 34: it stops there.
            host.Motor.velocity = new Vector3(0f, host.Motor.velocity.y, 36f);
            // Registers the forced 36 as carried speed, so the next landing starts from it.
            host.Movement.Carry(host.Motor.velocity, false);
            Engine.Step();
            while (!host.Motor.isGrounded)
            {
                Engine.Step();
            }
            Host.Tap(ref host.Input.jump);
            // 36 × 1.12 would pass the cap, so the hop stops at 34.
            Assert.Equal(34f, Host.Flat(host.Motor.velocity), 1);
        }

        [Fact]
        public void CarriedSpeedBleedsToMoveSpeedAndSteers()
        {
            using Host host = new Host().Run();
            host.Input.moveVector = Vector3.forward;
            Host.Tap(ref host.Input.skill3);
            Engine.Step();
            Host.Tap(ref host.Input.jump);
            // Steers right just after the long jump, so the turn acts on the carried speed.
            host.Input.moveVector = Vector3.right;
            Engine.Step(0.2f);

            // Steering turns the carry at 4 rad/s; the speed stays.
            Assert.InRange(Vector3.Angle(Vector3.forward, new Vector3(host.Motor.velocity.x, 0f, host.Motor.velocity.z)), 40f, 50f);
            // Just above the 6.6 move speed, so a single step's bleed drops it below. The carry
            // then ends at 0 and air control returns to 0.25.
            host.Movement.carrySpeed = 6.62f;
            Engine.Step();
            Assert.Equal(0f, (float)host.Movement.carrySpeed);
            Assert.Equal(0.25f, host.Motor.airControl);
        }

        [Fact]
        public void UtilityInTheAirHangsThenPlungesAndOpensTheHighJump()
        {
            using Host host = new Host().Run();
            JumpUp(host);

            Host.Tap(ref host.Input.skill3);
            Engine.Step();
            // The utility pressed in the air enters Sunsetter rather than Slide.
            Assert.Equal("Sunsetter", State(host));
            Engine.Step(0.2f);
            // After 0.2 s she hangs motionless; 0.15 s later she plunges at −50.
            Assert.Equal(Vector3.zero, host.Motor.velocity);
            Engine.Step(0.15f);
            Assert.Equal(-50f, host.Motor.velocity.y, 1);

            // Steps until Sunsetter ends on landing.
            while (State(host) == "Sunsetter")
            {
                Engine.Step();
            }
            Assert.Contains("Play_Sybil_PlungeLand", host.Sounds);
            // The plunge landing opens the high jump with more than 0.3 s left on its timer.
            Assert.True((float)host.Movement.highJumpTimer > 0.3f);
            Host.Tap(ref host.Input.jump);
            // The high jump rises at 17 × 1.42 = 24.14.
            Assert.Equal(17f * 1.42f, host.Motor.velocity.y, 1);
            Assert.Contains("Play_Sybil_HighJump", host.Sounds);
        }

        [Fact]
        public void HighJumpWindowCloses()
        {
            using Host host = new Host().Run();
            JumpUp(host);
            Host.Tap(ref host.Input.skill3);
            while (State(host) != "SybilMain" || !host.Motor.isGrounded)
            {
                Engine.Step();
            }
            // 0.36 s after the plunge lands the window has closed, so the jump below is the plain
            // 17 with no high jump sound.
            Engine.Step(0.36f);

            Host.Tap(ref host.Input.jump);
            Assert.Equal(17f, host.Motor.velocity.y, 1);
            Assert.DoesNotContain("Play_Sybil_HighJump", host.Sounds);
        }

        [Fact]
        public void BackflipOnlyOncePerLanding()
        {
            using Host host = new Host().Run();
            JumpUp(host);
            host.Input.moveVector = Vector3.forward;
            // One frame of forward input, then release, so she is standing still when the hang
            // begins.
            Engine.Step();
            host.Input.moveVector = Vector3.zero;

            Host.Tap(ref host.Input.skill3);
            Engine.Step(0.1f);
            Host.Tap(ref host.Input.jump);
            Assert.Contains("Play_Sybil_Backflip", host.Sounds);
            // The backflip rises at 17 × 1.25 = 21.25 and moves −6 along z.
            Assert.Equal(17f * 1.25f, host.Motor.velocity.y, 1);
            Assert.Equal(-6f, host.Motor.velocity.z, 1);

            // A second hang cannot flip again: the jump is ignored and the plunge follows.
            Engine.Step(0.6f);
            Host.Tap(ref host.Input.skill3);
            Engine.Step(0.1f);
            Host.Tap(ref host.Input.jump);
            Assert.Single(host.Sounds, s => s == "Play_Sybil_Backflip");
            Engine.Step(0.2f);
            // With the backflip spent, the hang ends in the usual −50 plunge.
            Assert.Equal(-50f, host.Motor.velocity.y, 1);

            // Landing re-arms it.
            Engine.Step(3f);
            // Landing sets backflipReady again.
            Assert.True((bool)host.Movement.backflipReady);
        }
    }
}
