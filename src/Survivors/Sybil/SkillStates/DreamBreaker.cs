/*
 * Runs one melee swing whose damage, animation, sound and reach are all chosen in OnEnter before
 * the base attack starts. The choice depends on whether she is airborne, whether the weapon is
 * thrown, the swing index and her power level from SybilMovement. With the weapon out she kicks,
 * in the air she alternates two air swings, and on the ground she plays the swing that matches the
 * index. An aerial hit bounces her upward, and a swing that hits nothing plays a swish once its
 * active window ends. Level 2 enlarges the shared hitbox, and OnExit restores it.
 */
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

        public override void OnEnter()
        {
            movement = GetComponent<SybilMovement>();
            aerial = characterMotor && !characterMotor.isGrounded;
            // With the weapon thrown she kicks instead of swinging.
            unarmed = movement && movement.WeaponOut;
            int powerLevel = movement ? movement.PowerLevel : 0;

            hitboxGroupName = "SwordGroup";
            // The third grounded swing is the finisher.
            damageCoefficient = unarmed ? SybilStaticValues.unarmedDamageCoefficient
                : aerial ? SybilStaticValues.airSwingDamageCoefficient
                : swingIndex == 2 ? SybilStaticValues.finisherDamageCoefficient
                : SybilStaticValues.swingDamageCoefficient;
            // Level 3 makes every hit 30% stronger.
            if (powerLevel >= 3)
            {
                // This multiplies whichever coefficient was picked above, so a finisher or an
                // unarmed kick gets both its own value and the bonus.
                damageCoefficient *= 1f + SybilStaticValues.powerDamageBonus;
            }
            procCoefficient = 1f;

            baseDuration = 0.5f;
            attackStartPercentTime = 0.2f;
            attackEndPercentTime = 0.5f;

            swingEffectPrefab = SybilAssets.swingEffect;
            hitEffectPrefab = SybilAssets.hitEffect;
            impactSound = SybilAssets.hitSound.index;
            // Indexed by swingIndex, so swishSounds needs an entry for every index the combo can
            // reach.
            swish = SybilAssets.swishSounds[swingIndex];

            // Level 2 widens the sword's reach for this swing; OnExit puts the scale back.
            if (powerLevel >= 2)
            {
                // Only the first hitbox in the group is scaled. The old scale is saved for OnExit,
                // and below level 2 hitbox stays null, so OnExit skips the restore.
                hitbox = FindHitBoxGroup(hitboxGroupName).hitBoxes[0].transform;
                hitboxScale = hitbox.localScale;
                hitbox.localScale = hitboxScale * SybilStaticValues.powerRangeScale;
            }

            // Called last so the base attack starts with every value set above.
            base.OnEnter();
        }

        protected override void PlayAttackAnimation()
        {
            string animation;
            if (unarmed)
            {
                animation = "DropKick";
            }
            else if (aerial)
            {
                // SybilMovement decides which of the two air swings plays, so consecutive air
                // swings can alternate.
                bool second = movement && movement.NextAirSwing();
                animation = second ? "AirSwing2" : "AirSwing1";
            }
            else
            {
                // swingIndex 0, 1 and 2 give "Swing1", "Swing2" and "Swing3".
                animation = "Swing" + (1 + swingIndex);
            }

            PlayCrossfade("FullBody, Override", animation, playbackRateParam, duration * 1.3f, 0.05f);
        }

        protected override void PlaySwingEffect()
        {
            if (!swingEffectPrefab)
            {
                return;
            }

            Vector3 direction = GetAimRay().direction;
            // Flattening keeps the effect level. When she aims almost straight up or down, the
            // flat part is too short to normalize, so her facing is used instead. For example, aim
            // (0.05, 0.99, 0.05) flattens to a squared length of 0.005, which is under 0.01.
            direction.y = 0;
            direction = direction.sqrMagnitude > 0.01f ? direction.normalized : characterDirection.forward;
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

            // The active window ends at half the swing's duration, since attackEndPercentTime is
            // 0.5 here.
            bool swingEnd = fixedAge >= duration * attackEndPercentTime;
            // swished makes the sound play once, and connected suppresses it if anything was hit.
            if (isAuthority && swingEnd && !connected && !swished && swish)
            {
                swished = true;
                EffectManager.SimpleSoundEffect(swish.index, characterBody.corePosition, true);
            }
        }

        protected override void OnHitEnemyAuthority()
        {
            connected = true;
            if (aerial && characterMotor && !characterMotor.isGrounded)
            {
                Vector3 velocity = characterMotor.velocity;
                // Max keeps any faster upward speed and raises anything slower, including a fall,
                // to the bounce speed.
                velocity.y = Mathf.Max(velocity.y, SybilStaticValues.ascendantBounce);
                characterMotor.velocity = velocity;
                Util.PlaySound("Play_Sybil_Bounce", gameObject);
            }

            base.OnHitEnemyAuthority();
        }

        public override void OnExit()
        {
            if (hitbox)
            {
                // Restores the scale saved in OnEnter so the next swing starts at normal size.
                hitbox.localScale = hitboxScale;
            }

            base.OnExit();
        }
    }
}
