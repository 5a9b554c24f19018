/*
 * Channels a heal that spends her stored magical power. With no power it only plays a guard sound
 * and ends after 0.1 seconds. Otherwise she moves at 30% speed for healDuration, then the server
 * spends the power and heals her. After that the authority returns her to the main state.
 */
using SybilMod.Survivors.Sybil.Components;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    public class Heal : BaseSkillState
    {
        private const float movementScale = 0.30f;

        private SybilMovement movement;
        private int levels;
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();

            movement = GetComponent<SybilMovement>();
            // Read once at entry. levels also marks the heal as still pending and is zeroed once
            // the heal is done.
            levels = movement ? movement.PowerLevel : 0;
            duration = SybilStaticValues.healDuration;

            if (levels <= 0)
            {
                Util.PlaySound("Play_Sybil_Guard", gameObject);
                duration = 0.1f;
                return;
            }

            PlayCrossfade("FullBody, Override", "Channel", "ShootGun.playbackRate", duration, 0.1f);
            Util.PlaySound("Play_Sybil_HealStep", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (characterMotor && levels > 0)
            {
                // Scaling the input direction each tick holds her to 30% of normal movement while
                // she channels.
                characterMotor.moveDirection *= movementScale;
            }

            if (fixedAge < duration)
            {
                return;
            }

            if (levels > 0)
            {
                if (NetworkServer.active && movement && healthComponent)
                {
                    // The heal uses the count SpendPower returns, not the level read at entry. For
                    // example, a return of 3 heals the fraction healBase plus three times
                    // healPerLevel.
                    int spent = movement.SpendPower(levels);
                    healthComponent.HealFraction(SybilStaticValues.healBase + SybilStaticValues.healPerLevel * spent, default);
                }

                // Sound and animation play on every instance, but only the server changes health.
                Util.PlaySound("Play_Sybil_Heal", gameObject);
                PlayAnimation("FullBody, Override", "BufferEmpty");
                levels = 0;
            }

            if (isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
