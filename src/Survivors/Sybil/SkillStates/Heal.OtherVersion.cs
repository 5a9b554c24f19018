/*
 * Trades SybilMovement's power levels for a heal after a short channel. With no power it plays a
 * guard sound and leaves after 0.1 seconds. Otherwise it channels for 1.1 seconds with movement
 * scaled down. Then the server spends the levels read on entry and heals a fraction of full
 * health.
 */
using EntityStates;
using RoR2;
using SybilMod.Survivors.Sybil.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    public class Heal : BaseSkillState
    {
        private int levels;
        private float duration;
        private SybilMovement movement;

        public override void OnEnter()
        {
            base.OnEnter();
            this.movement = base.GetComponent<SybilMovement>();
            this.levels = this.movement ? this.movement.PowerLevel : 0;
            this.duration = 1.1f;
            if (this.levels <= 0)
            {
                Util.PlaySound("Play_Sybil_Guard", base.gameObject);
                this.duration = 0.1f;
                return;
            }
            base.PlayCrossfade("FullBody, Override", "Channel", "ShootGun.playbackRate", this.duration, 0.1f);
            Util.PlaySound("Play_Sybil_HealStep", base.gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.characterMotor && this.levels > 0) base.characterMotor.moveDirection *= 0.3f;
            if (base.fixedAge < this.duration) return;
            if (this.levels > 0)
            {
                if (NetworkServer.active && this.movement && base.healthComponent)
                {
                    int spent = this.movement.SpendPower(this.levels);
                    // The heal grows with what was actually spent: 1 level heals 30 percent, 3
                    // levels heal 70 percent.
                    base.healthComponent.HealFraction(0.1f + 0.2f * spent, default);
                }
                Util.PlaySound("Play_Sybil_Heal", base.gameObject);
                this.PlayAnimation("FullBody, Override", "BufferEmpty");
                // Zeroing levels keeps later ticks from healing again before the state is left.
                this.levels = 0;
            }
            if (base.isAuthority) this.outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => EntityStates.InterruptPriority.PrioritySkill;
    }
}
