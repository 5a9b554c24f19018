/*
 * These tests drive a Host through held or tapped input and timed Engine.Step calls. They then
 * check the damage recorded in Host.Hits, enemy health, played sounds, spawned effects, buff
 * counts and state machine states. Each Host is created with using so it is disposed after the
 * test. Expected damage figures are fixed numbers, so any change to a skill's values must be
 * matched here.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace SybilMod.Tests
{
    public class CombatTests
    {
        /// <summary>
        /// Returns the class name of the named machine's current state, so assertions compare
        /// against names such as Idle.
        /// </summary>
        private static string State(Host host, string machine) => host.Machine(machine).state.GetType().Name;

        [Fact]
        public void HeldPrimarySwingsThreeTimesWithAFinisher()
        {
            using Host host = new Host().Run();
            CharacterBody enemy = Host.Enemy(0f, 2.5f);

            // The button stays down for all 1.7 s, which is long enough for four swings.
            host.Input.skill1.PushState(true);
            Engine.Step(1.7f);

            // The fourth swing starts the combo over.
            Assert.Equal(new[] { 28.8f, 28.8f, 40.8f, 28.8f }, Host.Hits.Select(d => (float)System.Math.Round(d, 2)));
            // The four hits sum to 28.8 + 28.8 + 40.8 + 28.8 = 127.2, so the enemy must be left at
            // 872.8, checked to two decimals.
            Assert.Equal(1000f - Host.Hits.Sum(), enemy.healthComponent.health, 2);
            Assert.Contains("Play_Sybil_HitEnemy", host.Sounds);
            // Every swing connected, so the miss sound must be absent while the hit sound plays.
            Assert.DoesNotContain("Play_Sybil_Swing1", host.Sounds);
            // One SybilHitEffect is expected per recorded hit.
            Assert.Equal(Host.Hits.Length, EffectManager.spawned.Count(e => e.prefab.name == "SybilHitEffect"));
        }

        [Fact]
        public void ComboStartsOverAfterTheGraceTime()
        {
            using Host host = new Host().Run();
            Host.Enemy(0f, 2.5f);

            Host.Tap(ref host.Input.skill1);
            Engine.Step(0.6f);
            Host.Tap(ref host.Input.skill1);
            Engine.Step(0.6f);
            // The extra 0.6 s with no input outlasts the grace time, so the third tap opens a
            // fresh combo at 28.8 instead of reaching the 40.8 finisher.
            Engine.Step(0.6f);
            Host.Tap(ref host.Input.skill1);
            Engine.Step(0.6f);

            Assert.Equal(new[] { 28.8f, 28.8f, 28.8f }, Host.Hits.Select(d => (float)System.Math.Round(d, 2)));
        }

        [Fact]
        public void SwingThatHitsNothingPlaysItsSoundOnce()
        {
            using Host host = new Host().Run();

            Host.Tap(ref host.Input.skill1);
            Engine.Step(0.6f);

            // A swing that misses plays Swing1 exactly once, and the weapon machine is back in
            // Idle within 0.6 s.
            Assert.Single(host.Sounds, s => s == "Play_Sybil_Swing1");
            Assert.Equal("Idle", State(host, "Weapon"));
        }

        [Fact]
        public void AirSwingThatHitsLiftsHer()
        {
            using Host host = new Host().Run();
            Host.Enemy(0f, 2.5f);
            host.sybil.transform.position = new Vector3(0f, 1.6f, 0f);
            // She is raised 1.6 units and stepped once, so the tap comes while she is off the
            // ground.
            Engine.Step();

            Host.Tap(ref host.Input.skill1);
            Engine.Step(0.1f);

            Assert.Single(Host.Hits);
            // An air hit must leave her rising faster than 12 units per second.
            Assert.True(host.Motor.velocity.y > 12f);
            Assert.Contains("Play_Sybil_Bounce", host.Sounds);
        }

        [Fact]
        public void WithTheWeaponOutThePrimaryKicks()
        {
            using Host host = new Host().Run();
            Host.Enemy(0f, 2.5f);
            host.Input.aimDirection = Vector3.right;
            Host.Tap(ref host.Input.skill2);
            host.Input.skill1.PushState(true);
            // Steps one frame at a time until the first hit is recorded, then checks its 19.2
            // damage and the DropKick state on the FullBody, Override layer.
            while (Host.Hits.Length == 0)
            {
                Engine.Step();
            }

            Assert.Equal(19.2f, Host.Hits[0], 2);
            Animator animator = host.sybil.modelLocator.modelTransform.GetComponent<Animator>();
            Assert.True(animator.GetCurrentAnimatorStateInfo(animator.GetLayerIndex("FullBody, Override")).IsName("DropKick"));
        }

        [Fact]
        public void PowerWidensTheSwingAtLevelTwoAndStrengthensItAtThree()
        {
            using Host host = new Host().Run();
            CharacterBody enemy = Host.Enemy(0f, 2.5f);
            Transform hitbox = host.sybil.modelLocator.modelTransform.GetComponent<HitBoxGroup>().hitBoxes[0].transform;
            Vector3 scale = hitbox.localScale;

            host.Movement.AddPower(16f);
            Host.Tap(ref host.Input.skill1);
            Engine.Step(0.2f);
            // At 0.2 s the hitbox depth is 1.35 times its base, and by 0.6 s the saved scale is
            // back while the damage is still the base 28.8.
            Assert.Equal(scale.z * 1.35f, hitbox.localScale.z, 4);
            Engine.Step(0.4f);
            Assert.Equal(scale, hitbox.localScale);
            Assert.Equal(28.8f, Host.Hits[0], 2);

            // Eight more power reaches level three, where the swing must deal 28.8 × 1.3 = 37.44.
            host.Movement.AddPower(8f);
            Host.Tap(ref host.Input.skill1);
            Engine.Step(0.6f);
            Assert.Equal(28.8f * 1.3f, Host.Hits[1], 2);
        }

        [Fact]
        public void HitsChargeMagicalPowerAndTheMeterShowsIt()
        {
            using Host host = new Host().Run();
            CharacterBody enemy = Host.Enemy(0f, 2.5f);
            void Hit(GameObject attacker, CharacterBody victim, float proc) =>
                victim.healthComponent.TakeDamage(new DamageInfo { attacker = attacker, damage = 1f, procCoefficient = proc });

            // Only this first hit may charge. The self-hit, the zero-proc hit and the hit she
            // takes from the enemy must leave the counts at (1, 13).
            Hit(host.sybil.gameObject, enemy, 13f);
            Hit(host.sybil.gameObject, host.sybil, 5f);
            Hit(host.sybil.gameObject, enemy, 0f);
            Hit(enemy.gameObject, host.sybil, 5f);
            Engine.Step();

            Assert.Equal((1, 13), (host.Buff("SybilMagicalPower"), host.Buff("SybilPowerCharge")));
            Assert.Single(host.Sounds, s => s == "Play_Sybil_PowerUp");
            // Takes every second GUI draw, starting with the second, as the meter fills, and
            // expects widths 92, 57.5 and 0.
            float[] fills = GUI.drawn.Where((d, i) => i % 2 == 1).Select(d => d.rect.width).ToArray();
            Assert.Equal(new[] { 92f, 92f * 0.625f, 0f }, fills);

            // Added to the earlier 13, a proc 30 hit must give three power stacks with 24 charge.
            Hit(host.sybil.gameObject, enemy, 30f);
            Assert.Equal((3, 24), (host.Buff("SybilMagicalPower"), host.Buff("SybilPowerCharge")));
        }

        [Fact]
        public void HealSpendsPowerForHalfHealthAfterItsChannel()
        {
            using Host host = new Host().Run();
            host.Movement.AddPower(20f);
            host.sybil.healthComponent.health = 30f;
            host.Input.moveVector = Vector3.forward;

            Host.Tap(ref host.Input.skill4);
            Engine.Step(0.5f);
            // While channelling, her forward speed is cut to 6.6 × 0.3 = 1.98, and her health is
            // unchanged until the channel ends.
            Assert.Equal(6.6f * 0.3f, host.Motor.velocity.z, 1);
            Assert.Equal(30f, host.sybil.healthComponent.health);
            Engine.Step(0.6f);

            // 30 + 50 = 80, half of the 100 health she starts with; the spent power leaves no
            // SybilMagicalPower stacks and 4 charge.
            Assert.Equal(80f, host.sybil.healthComponent.health, 2);
            Assert.Equal((0, 4), (host.Buff("SybilMagicalPower"), host.Buff("SybilPowerCharge")));
            Assert.Contains("Play_Sybil_Heal", host.Sounds);
            Assert.Equal("Idle", State(host, "Weapon"));
        }

        [Fact]
        public void HealWithoutPowerFizzles()
        {
            using Host host = new Host().Run();
            host.sybil.healthComponent.health = 30f;

            Host.Tap(ref host.Input.skill4);
            // Without power, the heal ends within 0.12 s with the guard sound and no healing.
            Engine.Step(0.12f);

            Assert.Equal("Idle", State(host, "Weapon"));
            Assert.Contains("Play_Sybil_Guard", host.Sounds);
            Assert.DoesNotContain("Play_Sybil_Heal", host.Sounds);
            Assert.Equal(30f, host.sybil.healthComponent.health);
        }

        [Fact]
        public void DropKickIntoAnEnemyHitsAndBouncesBack()
        {
            using Host host = new Host().Run();
            CharacterBody enemy = Host.Enemy(0f, 3.5f);
            host.sybil.transform.position = new Vector3(0f, 1.8f, 0f);
            Engine.Step();

            Host.Tap(ref host.Input.jump);
            Engine.Step(0.3f);

            Assert.Equal(30f, Assert.Single(Host.Hits), 2);
            // The bounce sends her backward along z faster than 5 units per second.
            Assert.True(host.Motor.velocity.z < -5f);
            Assert.Contains("Play_Sybil_WallKick", host.Sounds);
        }

        [Fact]
        public void SlideIsBrieflyInvincible()
        {
            using Host host = new Host().Run();
            CharacterBody enemy = Host.Enemy(0f, 10f);
            void Hit() => host.sybil.healthComponent.TakeDamage(new DamageInfo { attacker = enemy.gameObject, damage = 10f });

            Host.Tap(ref host.Input.skill3);
            Engine.Step();
            // One step into the slide a 10-damage hit is ignored; 0.12 s later the same hit lands
            // and takes her from 100 to 90.
            Hit();
            Assert.Equal(100f, host.sybil.healthComponent.health);
            Engine.Step(0.12f);
            Hit();
            Assert.Equal(90f, host.sybil.healthComponent.health);
        }

        [Fact]
        public void PlungeHitsOnceAndTheLandingBlastFallsOff()
        {
            using Host host = new Host().Run();
            CharacterBody near = Host.Enemy(0f, 1.1f);
            CharacterBody far = Host.Enemy(0f, 4.5f);
            host.sybil.transform.position = new Vector3(0f, 8f, 0f);
            Engine.Step();

            Host.Tap(ref host.Input.skill3);
            Engine.Step(1f);

            // From 8 units up, the near enemy takes 48 from the plunge and 60 from the blast,
            // leaving 892. The far enemy only gets the weaker 30, leaving 970.
            Assert.Equal(1000f - 48f - 60f, near.healthComponent.health, 2);
            Assert.Equal(1000f - 30f, far.healthComponent.health, 2);
            Assert.Contains(EffectManager.spawned, e => e.prefab.name == "BeetleGuardGroundSlam");
        }
    }
}
