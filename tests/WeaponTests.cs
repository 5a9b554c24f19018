/*
 * Checks the thrown weapon and the kick tracker in a running Host. The throw flies out, hits once,
 * hovers, then returns and is caught, and a wall, a miss or a kill sends it back on other timings.
 * A drop kick on the hovering weapon sends it into a target for a stronger hit, and the tracker
 * marks the enemy nearest the crosshair and tints its indicator. Enemies come from Host.Enemy and
 * hit damage is read from Host.Hits. Expected damage is 60 for the thrown hit and 96 for the
 * kicked return, against 1000 health.
 */
using System.Linq;
using System.Reflection;
using RoR2;
using UnityEngine;
using Xunit;

namespace SybilMod.Tests
{
    public class WeaponTests
    {
        /// <summary>
        /// The hand slot's scale shows where the weapon is: near zero while it is out, one once it
        /// is caught.
        /// </summary>
        private static Transform Hand(Host host) => host.sybil.modelLocator.modelTransform.Find("Armature/handSlot_R");

        /// <summary>
        /// Found by type name among the body's components and returned as dynamic, so tests can
        /// read its members.
        /// </summary>
        private static dynamic Tracker(Host host) => host.sybil.GetComponents<MonoBehaviour>().First(c => c.GetType().Name == "SybilKickTracker");

        /// <summary>
        /// Aims from her core toward the target's core.
        /// </summary>
        private static void Aim(Host host, CharacterBody at) => host.Input.aimDirection = (at.corePosition - host.sybil.corePosition).normalized;

        // Throws at the enemy and waits until the weapon hovers over it.
        private static void ThrowAt(Host host, CharacterBody enemy)
        {
            Aim(host, enemy);
            Host.Tap(ref host.Input.skill2);
            // Steps until the first hit lands, so the enemy must be within the throw's reach or
            // this never ends.
            while (Host.Hits.Length == 0)
            {
                Engine.Step();
            }
            Engine.Step(0.2f);
        }

        // Puts her in the air 2 short of the weapon over the enemy, aiming at the target, and drop
        // kicks.
        private static void KickFrom(Host host, CharacterBody hovered, Vector3 aim)
        {
            host.sybil.transform.position = hovered.corePosition + new Vector3(0f, 1.7f, -2f);
            // Zeroed so the kick starts from rest.
            host.Motor.velocity = Vector3.zero;
            host.Input.aimDirection = aim;
            // The tracker looks again within 0.1 s.
            Engine.Step(0.1f);
            Host.Tap(ref host.Input.jump);
            Engine.Step(0.1f);
        }

        [Fact]
        public void ThrownWeaponHitsOnceHoversReturnsAndIsCaught()
        {
            using Host host = new Host().Run();
            CharacterBody enemy = Host.Enemy(0f, 10.5f);
            Aim(host, enemy);

            Host.Tap(ref host.Input.skill2);
            Assert.Contains("Play_Sybil_SoulCutter", host.Sounds);
            Engine.Step(0.12f);
            Assert.Empty(Host.Hits);
            // 0.12 s in, nothing is hit yet and the hand is scaled to 0.0001, so the weapon no
            // longer shows there.
            Assert.Equal(0.0001f, Hand(host).localScale.x, 6);
            // At 55/s from 0.5 ahead it reaches the enemy's reach, 8.3 further, in 0.15 s.
            Engine.Step(0.05f);
            // At 0.17 s exactly one hit of 60 has landed.
            Assert.Equal(60f, Assert.Single(Host.Hits), 2);

            // It hovers for 0.9 s, then speeds back from 2/s and is caught 2.5 s after the throw.
            Engine.Step(2.1f);
            // At 2.27 s the catch sound has not played; by 2.77 s it has, with still only one hit.
            // The hand is back to full scale and the override layer plays WeaponCatch.
            Assert.DoesNotContain("Play_Sybil_Guard", host.Sounds);
            Engine.Step(0.5f);
            Assert.Single(Host.Hits);
            Assert.Contains("Play_Sybil_Guard", host.Sounds);
            Assert.Equal(Vector3.one, Hand(host).localScale);
            Animator animator = host.sybil.modelLocator.modelTransform.GetComponent<Animator>();
            Assert.True(animator.GetCurrentAnimatorStateInfo(animator.GetLayerIndex("FullBody, Override")).IsName("WeaponCatch"));
        }

        [Fact]
        public void WallSendsTheWeaponBackAndAMissReturnsAfterItsFlight()
        {
            using Host host = new Host().Run();
            Host.Enemy(0f, 10.5f);
            // A wall between her and the enemy, 5 ahead.
            GameObject wall = Game.AddWorldBox(new Vector3(0f, 2f, 5f), new Vector3(10f, 4f, 1f));

            Host.Tap(ref host.Input.skill2);
            Engine.Step(1.5f);
            // The weapon meets the wall, hits nothing and is back within 1.5 s.
            Assert.Empty(Host.Hits);
            Assert.Contains("Play_Sybil_Guard", host.Sounds);

            Object.Destroy(wall);
            host.Input.aimDirection = Vector3.right;
            // The wall is gone and she aims at +x where no enemy stands; 1.1 s passes first so the
            // stock has returned.
            Engine.Step(1.1f);
            Host.Tap(ref host.Input.skill2);
            Engine.Step(3.5f);
            // A miss flies its full course: there is no second catch within 3.5 s, but there is
            // one within 4.5 s.
            Assert.Single(host.Sounds, s => s == "Play_Sybil_Guard");
            Engine.Step(1f);
            Assert.Equal(2, host.Sounds.Count(s => s == "Play_Sybil_Guard"));
        }

        [Fact]
        public void SecondaryWhileTheWeaponIsOutRefundsAndThrowsNothing()
        {
            using Host host = new Host().Run();
            Host.Tap(ref host.Input.skill2);
            Engine.Step(0.5f);
            // The stock is back by 1.1 s, while the weapon is still out; an unhit throw is caught
            // only later.
            Assert.Equal(0, host.sybil.skillLocator.secondary.stock);
            Engine.Step(0.6f);
            Assert.Equal(1, host.sybil.skillLocator.secondary.stock);

            Host.Tap(ref host.Input.skill2);
            Engine.Step();

            // Pressing again while the weapon is out uses no stock and throws nothing, with still
            // only one throw sound.
            Assert.Equal(1, host.sybil.skillLocator.secondary.stock);
            Assert.Single(host.Sounds, s => s == "Play_Sybil_SoulCutter");
        }

        [Fact]
        public void WeaponReturnsAtOnceWhenTheHoveredEnemyDies()
        {
            using Host host = new Host().Run();
            CharacterBody enemy = Host.Enemy(0f, 4f);
            ThrowAt(host, enemy);

            // Killing the hovered enemy sends the weapon back within 1 s instead of after the full
            // hover.
            enemy.healthComponent.health = 0f;
            Engine.Step(1f);

            Assert.Contains("Play_Sybil_Guard", host.Sounds);
        }

        [Fact]
        public void DropKickSendsTheWeaponBackIntoItsTargetHarder()
        {
            using Host host = new Host().Run();
            CharacterBody enemy = Host.Enemy(0f, 6f);
            ThrowAt(host, enemy);

            // Aimed at the enemy below: the tracker marks it.
            KickFrom(host, enemy, new Vector3(0f, -1.7f, 2f).normalized);
            Engine.Step(0.2f);

            // Hits rounded to 2 decimals: 60 from the throw and 96 from the kicked weapon, 1.6
            // times as much, so health ends at 1000 − 156 = 844.
            Assert.Equal(new[] { 60f, 96f }, Host.Hits.Select(d => (float)System.Math.Round(d, 2)));
            Assert.Equal(1000f - 156f, enemy.healthComponent.health, 2);
            // Kicking the weapon plays the wall kick sound and bounces her up faster than 5.
            Assert.Contains("Play_Sybil_WallKick", host.Sounds);
            Assert.True(host.Motor.velocity.y > 5f);
        }

        [Fact]
        public void KickedWeaponGoesToTheNearestOtherEnemyAheadWhenNoneIsMarked()
        {
            using Host host = new Host().Run();
            CharacterBody hovered = Host.Enemy(0f, 6f);
            CharacterBody other = Host.Enemy(20f, 20f);
            ThrowAt(host, hovered);

            // 45° off the other enemy: too far from the crosshair to mark, inside the kick's 75°.
            KickFrom(host, hovered, Vector3.forward);
            // 0.6 s lets the kicked weapon reach the other enemy.
            Engine.Step(0.6f);

            Assert.Equal(1000f - 96f, other.healthComponent.health, 2);
            // The other enemy takes the 96, and the hovered one only the throw's 60.
            Assert.Equal(1000f - 60f, hovered.healthComponent.health, 2);
            // She kicks off the other way.
            Assert.True(host.sybil.transform.position.x < -1f);
        }

        [Fact]
        public void NoKickRightAfterTheThrow()
        {
            using Host host = new Host().Run();
            // Placed at 1.6 height, then throw and jump are pressed in the same frame.
            host.sybil.transform.position = new Vector3(0f, 1.6f, 0f);
            Engine.Step();
            host.Input.aimDirection = Vector3.right;
            Host.Tap(ref host.Input.skill2);
            Host.Tap(ref host.Input.jump);
            Engine.Step(0.1f);

            // No kick off the weapon comes from a jump in the same frame as the throw.
            Assert.DoesNotContain("Play_Sybil_WallKick", host.Sounds);
        }

        [Fact]
        public void TrackerMarksTheEnemyNearestTheCrosshairAndTintsTheIndicator()
        {
            using Host host = new Host().Run();
            CharacterBody ahead = Host.Enemy(1f, 20f);
            CharacterBody aside = Host.Enemy(6f, 20f);
            Host.Enemy(0f, 75f);
            CharacterBody hidden = Host.Enemy(-20f, 20f);
            // A box between her and the enemy at −20, so that one is out of sight.
            Game.AddWorldBox(new Vector3(-10f, 2f, 10f), new Vector3(3f, 4f, 3f));
            dynamic tracker = Tracker(host);
            // The indicator is a private field, read by reflection.
            Indicator indicator = (Indicator)((object)tracker).GetType().GetField("indicator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tracker);
            Color Tint() => indicator.visualizerInstance.GetComponentInChildren<SpriteRenderer>().color;

            Engine.Step(0.1f);
            // After 0.1 s the enemy nearest the crosshair is marked, and the indicator sits on its
            // core with the in-hand tint.
            Assert.Same(ahead.healthComponent, ((HurtBox)tracker.Target).healthComponent);
            Assert.Equal(ahead.corePosition, indicator.visualizerInstance.transform.position);
            Assert.Equal(new Color(1f, 0.85f, 0.15f), Tint());

            Aim(host, hidden);
            Engine.Step(0.1f);
            // Aimed at the enemy behind the box, nothing is marked and the indicator is removed.
            Assert.Null(tracker.Target);
            Assert.Null(indicator.visualizerInstance);

            Aim(host, aside);
            Engine.Step(0.1f);
            Assert.Same(aside.healthComponent, ((HurtBox)tracker.Target).healthComponent);
            Host.Tap(ref host.Input.skill2);
            Engine.Step(0.05f);
            // With the weapon thrown, the tint turns white.
            Assert.Equal(Color.white, Tint());

            aside.healthComponent.health = 0f;
            Engine.Step();
            HurtBox target = tracker.Target;
            // Killing the marked enemy drops it within one step; the target may then be another
            // enemy or null, hence the null-conditional.
            Assert.NotSame(aside.healthComponent, target?.healthComponent);
        }

        [Fact]
        public void IndicatorTurnsBlueDuringADropKickWithTheWeaponOut()
        {
            using Host host = new Host().Run();
            CharacterBody enemy = Host.Enemy(0f, 20f);
            dynamic tracker = Tracker(host);
            Indicator indicator = (Indicator)((object)tracker).GetType().GetField("indicator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tracker);
            host.Input.aimDirection = Vector3.right;
            // The weapon is thrown toward +x, away from the enemy, so it is still out during the
            // kick.
            Host.Tap(ref host.Input.skill2);
            Aim(host, enemy);
            Host.Tap(ref host.Input.jump);
            Engine.Step(0.2f);
            // A ground jump, then 0.2 s later an air jump, which is a drop kick.
            Host.Tap(ref host.Input.jump);
            Engine.Step();

            // A drop kick with the weapon out gives the indicator its blue tint.
            Assert.Equal(new Color(0.3f, 0.65f, 1f), indicator.visualizerInstance.GetComponentInChildren<SpriteRenderer>().color);
        }
    }
}
