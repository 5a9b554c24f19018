using SybilMod.Modules.BaseStates;
using SybilMod.Survivors.Sybil.Components;
using RoR2;
using UnityEngine;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    public class DreamBreaker : BaseMeleeAttack
    {
        private SybilMovement movement;
        private bool aerial;
        private bool unarmed;
        private Transform hitbox;
        private Vector3 hitboxScale;
        private NetworkSoundEventDef swish;
        private bool connected;
        private bool swished;

        protected override void PlayAttackAnimation()
        {
            string animation;
            // Unarmed takes precedence over aerial, so she always kicks while the weapon is out.
            if (unarmed)
            {
                animation = "DropKick";
            }
            else if (aerial)
            {
                // With no movement component this is always AirSwing1.
                bool second = movement && movement.NextAirSwing();
                animation = second ? "AirSwing2" : "AirSwing1";
            }
            else
            {
                // swingIndex 0 plays "Swing1".
                animation = "Swing" + (1 + swingIndex);
            }

            // The crossfade runs 1.3 times the attack duration.
            PlayCrossfade("FullBody, Override", animation, playbackRateParam, duration * 1.3f, 0.05f);
        }

        protected override void PlaySwingEffect()
        {
            if (!swingEffectPrefab)
            {
                return;
            }

            // The aim is flattened to horizontal. Aiming nearly straight up or down leaves almost
            // nothing, so facing is used instead, and LookRotation is never given a zero vector.
            Vector3 direction = GetAimRay().direction;
            direction.y = 0;
            direction = direction.sqrMagnitude > 0.01f ? direction.normalized : characterDirection.forward;
            // The effect spawns 1.4 units ahead and 0.3 units up, and is not sent over the
            // network.
            EffectManager.SpawnEffect(swingEffectPrefab, new EffectData
            {
                origin = transform.position + direction * 1.4f + Vector3.up * 0.3f,
                rotation = Quaternion.LookRotation(direction),
                scale = 1.5f
            }, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            bool swingEnd = fixedAge >= duration * attackEndPercentTime;
            // The whiff sound plays at most once, and only if nothing was hit by the end of the
            // swing window.
            if (isAuthority && swingEnd && !connected && !swished && swish)
            {
                swished = true;
                EffectManager.SimpleSoundEffect(swish.index, characterBody.corePosition, true);
            }
        }

        protected override void OnHitEnemyAuthority()
        {
            // This is set before the base call, so a hit always suppresses the whiff sound.
            connected = true;
            if (aerial && characterMotor && !characterMotor.isGrounded)
            {
                Vector3 velocity = characterMotor.velocity;
                // The upward speed is raised to at least 13. A fall at -8 becomes 13, a rise at 20
                // stays 20, and horizontal speed is untouched.
                velocity.y = Mathf.Max(velocity.y, 13.0f);
                characterMotor.velocity = velocity;
                Util.PlaySound("Play_Sybil_Bounce", gameObject);
            }

            base.OnHitEnemyAuthority();
        }

        public override void OnExit()
        {
            if (hitbox)
            {
                // Restores the saved scale so any change made for this swing does not carry into
                // later states.
                hitbox.localScale = hitboxScale;
            }

            base.OnExit();
        }
    }
}
