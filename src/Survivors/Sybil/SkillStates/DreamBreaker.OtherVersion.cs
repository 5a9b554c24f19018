/*
 * Builds on BaseMeleeAttack to pick the swing animation from the unarmed, aerial and swing-index
 * state, and to place a flat swing effect in front of the body. If nothing was hit, it plays a
 * networked whiff sound once at the attack's end time. A hit lifts an airborne attacker. The
 * connected flag set in OnHitEnemyAuthority is what suppresses the whiff in FixedUpdate.
 */
using EntityStates;
using RoR2;
using SybilMod.Modules.BaseStates;
using SybilMod.Survivors.Sybil.Components;
using UnityEngine;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    public class DreamBreaker : BaseMeleeAttack
    {
        private bool aerial;
        private bool unarmed;
        private SybilMovement movement;
        private Vector3 hitboxScale;
        private Transform hitbox;
        /// <summary>
        /// Static, so the AirSwing1/AirSwing2 alternation is shared by every instance and carries
        /// over from one aerial swing to the next.
        /// </summary>
        private static int airSwingCount;
        private NetworkSoundEventDef swish;
        private bool connected, swished;

        protected override void PlayAttackAnimation()
        {
            if (this.unarmed)
            {
                base.PlayCrossfade("FullBody, Override", "DropKick", this.playbackRateParam, this.duration * 1.3f, 0.05f);
                return;
            }
            string anim = this.aerial
                ? (airSwingCount++ % 2 == 0 ? "AirSwing1" : "AirSwing2")
                : $"Swing{1 + this.swingIndex}";
            base.PlayCrossfade("FullBody, Override", anim, this.playbackRateParam, this.duration * 1.3f, 0.05f);
        }

        protected override void PlaySwingEffect()
        {
            if (!this.swingEffectPrefab) return;
            Vector3 forward = base.GetAimRay().direction;
            forward.y = 0f;
            // Aiming straight up or down flattens to almost nothing, so the facing direction is
            // used instead of normalizing a near-zero vector.
            forward = forward.sqrMagnitude > 0.01f ? forward.normalized : base.characterDirection.forward;
            EffectManager.SpawnEffect(this.swingEffectPrefab, new EffectData
            {
                origin = base.transform.position + forward * 1.4f + Vector3.up * 0.3f,
                rotation = Quaternion.LookRotation(forward),
                scale = 1.5f
            }, transmit: false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Guarded by swished so the sound plays at most once per swing; transmit is true so
            // other clients hear it too.
            if (base.isAuthority && !this.swished && !this.connected && this.swish
                && base.fixedAge >= this.duration * this.attackEndPercentTime)
            {
                this.swished = true;
                EffectManager.SimpleSoundEffect(this.swish.index, base.characterBody.corePosition, true);
            }
        }

        protected override void OnHitEnemyAuthority()
        {
            this.connected = true;
            if (this.aerial && base.characterMotor && !base.characterMotor.isGrounded)
            {
                // Drill up - pop off whatever you hit and keep climbing
                Vector3 v = base.characterMotor.velocity;
                // Only raises vertical speed: falling at -20 becomes 13, while rising at 18 stays
                // 18.
                v.y = Mathf.Max(v.y, 13f);
                base.characterMotor.velocity = v;
                Util.PlaySound("Play_Sybil_Bounce", base.gameObject);
            }
            base.OnHitEnemyAuthority();
        }

        public override void OnExit()
        {
            if (this.hitbox) this.hitbox.localScale = this.hitboxScale;
            base.OnExit();
        }
    }
}
