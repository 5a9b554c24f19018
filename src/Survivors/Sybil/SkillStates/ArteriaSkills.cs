/*
 * Secondary skill states: two charge states share a base that counts toward a ready time scaled by
 * attack speed and, on key release, moves to either a piercing projectile or a stationary area
 * blast. Each subclass only picks the attack that follows, through ReleaseState. Both attacks read
 * magical power from the shared SybilMovement component. The projectile spends one level on the
 * server and doubles its damage, while the blast only reads the level to scale its damage and
 * radius. Only the authority changes state, and each attack ends itself after a duration scaled by
 * attack speed.
 */
using EntityStates;
using SybilMod.Survivors.Sybil.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    // universal charge+release secondary: hold to charge, release once ready to fire
    // the skill's form; released before it is ready, nothing fires.
    // used by the soul cutter and strikebreak forms
    public class ChargeSoulCutter : ChargeWeapon
    {
        /// <summary>
        /// Each call builds a new state instance, so nothing carries over from one charge to the
        /// next.
        /// </summary>
        protected override EntityStates.EntityState ReleaseState() => new SoulCutter();
    }

    public class ChargeStrikebreak : ChargeWeapon
    {
        protected override EntityStates.EntityState ReleaseState() => new Strikebreak();
    }

    /// <summary>
    /// Subclasses supply only the follow-up state. Charge timing, sounds, the weapon display and
    /// cleanup all happen here.
    /// </summary>
    public abstract class ChargeWeapon : EntityStates.BaseSkillState
    {
        /// <summary>
        /// Cached in OnEnter and reused in OnExit. The component may be missing, so every use
        /// checks it first.
        /// </summary>
        protected SybilMovement movement;
        /// <summary>
        /// Set once when the ready time is passed and never reset within the state. It decides
        /// whether release fires and whether OnExit clears the gesture layer.
        /// </summary>
        private bool ready;
        /// <summary>
        /// Keeps the playing ID returned when the charge loop starts, so OnExit can stop exactly
        /// that sound.
        /// </summary>
        private uint chargeSound;

        protected abstract EntityState ReleaseState();

        public override void OnEnter()
        {
            base.OnEnter();
            movement = GetComponent<SybilMovement>();
            if (movement) movement.ShowWeapon(10f); // held until release fades it out
            PlayCrossfade("Gesture, Override", "ThrowBomb", "ThrowBomb.playbackRate", 10f, 0.1f);
            chargeSound = RoR2.Util.PlaySound("Play_Sybil_Charge", gameObject);
            StartAimMode(2f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The ready time shrinks with attack speed: 0.55 s at attack speed 1, 0.275 s at
            // attack speed 2. It is recomputed every tick, so a change in attack speed during the
            // charge moves it.
            float readyAt = 0.55f / attackSpeedStat;
            // The flag makes the ready sound play only once per charge.
            if (!ready && fixedAge >= readyAt)
            {
                ready = true;
                RoR2.Util.PlaySound("Play_Sybil_ChargeReady", gameObject);
            }
            // Only the authority reads input and picks the next state.
            if (isAuthority && !IsKeyDownAuthority())
            {
                // released early: back to main without firing
                if (ready) outer.SetNextState(ReleaseState());
                else outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // Stops the charge loop on every exit, including when another state interrupts the
            // charge.
            AkSoundEngine.StopPlayingID(chargeSound);
            // Only an unready exit resets the gesture layer. A ready exit leaves it as it is for
            // the attack that follows.
            if (!ready) this.PlayAnimation("Gesture, Override", "BufferEmpty");
            // Cuts the long display set in OnEnter down to 0.3 s. The release state runs its own
            // OnEnter after this and sets a longer display.
            if (movement) movement.ShowWeapon(0.3f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // The charge holds a lower priority than its two attacks, which return PrioritySkill.
            return InterruptPriority.Skill;
        }
    }

    // soul cutter: one piercing crescent, fired along the aim ray.
    // with magical power it spends a level for a stronger bolt
    public class SoulCutter : EntityStates.BaseSkillState
    {
        /// <summary>
        /// Base length before attack speed, divided once in OnEnter: at attack speed 1.5, 0.45 s
        /// becomes 0.3 s.
        /// </summary>
        private float duration = 0.45f;

        public override void OnEnter()
        {
            base.OnEnter();
            duration /= attackSpeedStat;
            SybilMovement movement = GetComponent<SybilMovement>();
            // Decided before the level is spent, so a single remaining level still gives a powered
            // bolt.
            bool powered = movement && movement.PowerLevel > 0;
            // the level is spent on the server
            if (powered && NetworkServer.active) movement.SpendPower(1);
            if (movement) movement.ShowWeapon(duration + 0.2f);
            // The animation lasts 1.6 times the state's duration, so it is still playing when the
            // state returns to main.
            PlayCrossfade("FullBody, Override", "SoulCutter", "ThrowBomb.playbackRate", duration * 1.6f, 0.05f);
            RoR2.Util.PlaySound("Play_Sybil_SoulCutter", gameObject);
            if (isAuthority)
            {
                // the bolt spawns at the aim origin, toward the crosshair
                Ray aim = GetAimRay();
                // Damage is 5 times the damage stat, doubled when powered: a damage stat of 12
                // gives 60, or 120 when powered. The same flag picks the powered prefab.
                RoR2.Projectile.ProjectileManager.instance.FireProjectile(
                    new RoR2.Projectile.FireProjectileInfo
                    {
                        projectilePrefab = powered ? SybilAssets.soulCutterPoweredPrefab : SybilAssets.soulCutterPrefab,
                        position = aim.origin,
                        rotation = RoR2.Util.QuaternionSafeLookRotation(aim.direction),
                        owner = gameObject,
                        damage = damageStat * 5f * (powered ? 2f : 1f),
                        force = 600f,
                        crit = RollCrit(),
                        damageTypeOverride = RoR2.DamageTypeCombo.GenericSecondary
                    });
                AddRecoil(-1f, -1.5f, -0.3f, 0.3f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Ends after the scaled duration, checked only on the authority.
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }

    // heavy strike that holds her in place and blasts the area in front of her;
    // magical power widens and strengthens the blast
    public class Strikebreak : EntityStates.BaseSkillState
    {
        /// <summary>
        /// Base 0.6 s. At attack speed 2 the strike lasts 0.3 s and the blast comes at 0.09 s,
        /// which is 30% of that.
        /// </summary>
        private float duration = 0.6f;

        public override void OnEnter()
        {
            base.OnEnter();
            duration /= attackSpeedStat; // attack speed shortens the whole strike
            SybilMovement movement = GetComponent<SybilMovement>();
            if (movement)
            {
                movement.ShowWeapon(duration + 0.2f);
                movement.StopCarry();
            }
            PlayCrossfade("FullBody, Override", "Swing3", "Slash.playbackRate", duration * 1.4f, 0.05f);
            RoR2.Util.PlaySound("Play_Sybil_Strikebreak", gameObject);
        }

        /// <summary>
        /// Guards the single blast. It is set before the authority check, so instances without
        /// authority also stop testing the threshold.
        /// </summary>
        private bool fired;
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // grounded she stands still; in the air she only sinks slowly
            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                // Runs every tick. On the ground she stops completely. In the air, horizontal
                // speed is dropped and vertical speed is held at no lower than -4, so a fall at
                // -20 becomes -4 while a rise at 5 is kept.
                characterMotor.velocity = characterMotor.isGrounded
                    ? Vector3.zero
                    : new Vector3(0f, Mathf.Max(characterMotor.velocity.y, -4f), 0f);
            }
            // the blast fires partway through the swing
            if (!fired && fixedAge >= duration * 0.3f)
            {
                fired = true;
                if (isAuthority)
                {
                    SybilMovement movement = GetComponent<SybilMovement>();
                    // Without a movement component the level counts as 0, which gives the base
                    // blast.
                    int power = movement ? movement.PowerLevel : 0;
                    // The blast centre is 2.2 units ahead of the body's core along its facing.
                    Vector3 center = characterBody.corePosition + characterDirection.forward * 2.2f;
                    // Damage is 8 times the damage stat, times 1.3 from level 3 up. The radius is
                    // 3.5, or 4.5 from level 2. At level 3 both apply, so a damage stat of 10 hits
                    // for 104 in a 4.5 radius. With no falloff, every target inside takes the full
                    // amount.
                    new RoR2.BlastAttack
                    {
                        attacker = gameObject,
                        inflictor = gameObject,
                        teamIndex = GetTeam(),
                        baseDamage = damageStat * 8f * (power >= 3 ? 1.3f : 1f), // level 3: harder hit
                        baseForce = 2500f,
                        position = center,
                        radius = power >= 2 ? 4.5f : 3.5f, // level 2: wider blast
                        falloffModel = RoR2.BlastAttack.FalloffModel.None,
                        procCoefficient = 1f,
                        crit = RollCrit(),
                        damageType = RoR2.DamageTypeCombo.GenericSecondary,
                        attackerFiltering = RoR2.AttackerFiltering.NeverHitSelf,
                        impactEffect = RoR2.EffectCatalog.FindEffectIndexFromPrefab(SybilAssets.hitEffect)
                    }.Fire();
                    // Only the authority reaches this line, so transmit sends the effect on to the
                    // other clients.
                    RoR2.EffectManager.SpawnEffect(SybilAssets.plungeLandEffect,
                        new RoR2.EffectData { origin = center, scale = 3.5f }, transmit: true);
                    AddRecoil(-3f, -4f, -1f, 1f);
                }
            }
            // The blast's test comes first in the same tick and its threshold is 30% of this one,
            // so the blast has always fired before the state ends.
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
